#!/usr/bin/env bash
# Stand-ins for the Windows programs that DualSenseUDP talks to, none of which is here:
# - Steam: its key HKCU\SOFTWARE\Valve\Steam, value SteamPath (Mono keeps it in a file), and a
#   config/libraryfolders.vdf listing two libraries, the first holding Red Dead Redemption 2, the
#   second Cyberpunk 2077 and Red Dead Redemption 2.
# - The companion programs CyberpunkUDP.exe and RDR2Udp.exe, in those game folders, and
#   ForzaDualSense.exe, in the app folder's mods/forza_trigger: copies of /bin/sleep, which keep
#   their names under Mono and wait the 7878 seconds they are handed, until killed.
# - The games: a copy of /bin/sleep under the game's process name, running until stopped.
# Usage: stubs/standins.sh steam FOLDER APPFOLDER   lays out Steam and the companions in FOLDER
#        stubs/standins.sh game NAME FOLDER         runs the game NAME, e.g. Cyberpunk2077, until killed
set -eu
case "$1" in
steam)
    root=$(realpath -m "$2")
    registry=~/.mono/registry/CurrentUser/software/valve/steam
    mkdir -p "$root/steam/config" "$registry"
    echo "<values><value name=\"SteamPath\" type=\"string\">$root/steam</value></values>" > "$registry/values.xml"
    printf '"libraryfolders"\n{\n\t"0"\n\t{\n\t\t"path"\t\t"%s"\n\t}\n\t"1"\n\t{\n\t\t"path"\t\t"%s"\n\t}\n}\n' \
        "$root/library0" "$root/library1" > "$root/steam/config/libraryfolders.vdf"
    for companion in "library0/steamapps/common/Red Dead Redemption 2/DualSense/RDR2Udp.exe" \
        "library1/steamapps/common/Red Dead Redemption 2/DualSense/RDR2Udp.exe" \
        "library1/steamapps/common/Cyberpunk 2077/bin/x64/plugins/cyber_engine_tweaks/mods/DualSense Support/config/CyberpunkUDP.exe"; do
        mkdir -p "$(dirname "$root/$companion")"
        cp /bin/sleep "$root/$companion"
    done
    mkdir -p "$3/mods/forza_trigger"
    cp /bin/sleep "$3/mods/forza_trigger/ForzaDualSense.exe"
    ;;
game)
    mkdir -p "$3"
    cp /bin/sleep "$3/$2"
    exec "$3/$2" infinity
    ;;
esac
