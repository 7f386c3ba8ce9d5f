/*
 * Tests GameUtils against a temporary Steam setup built by Stand: the registry key with
 * libraryfolders.vdf, library folders, the local config file and sleep processes named like games.
 * The tests cover finding game folders, seeing processes, checking mod installs and comparing
 * versions. Each test gets a fresh Stand and disposes it afterwards. The "Stand" collection runs
 * these tests apart from DualSenseUdpTests, because both share the registry key, the config folder
 * and the process names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DualSenseUDP.Tests
{
    [Collection("Stand")]
    public class GameUtilsTests : IDisposable
    {
        private readonly Stand stand = new Stand();

        public void Dispose()
        {
            stand.Dispose();
        }

        /// <summary>
        /// Creates the library folder and a steamapps/common/&lt;game&gt; folder for each game;
        /// with no games given there is no steamapps folder at all.
        /// </summary>
        private string Library(string name, params string[] games)
        {
            string library = Path.Combine(stand.Root, name);
            Directory.CreateDirectory(library);
            foreach (string game in games)
            {
                Directory.CreateDirectory(library + "/steamapps/common/" + game);
            }
            return library;
        }

        [Fact]
        public void GameFolderFromTheLastLocalEntryElseTheFirstSteamLibraryHoldingIt()
        {
            // a holds no games, b holds RDR2 and c holds RDR2 and Cyberpunk, so RDR2 resolves to
            // b, the first library holding it, and Cyberpunk resolves to c.
            string[] libraries = { Library("a"), Library("b", "Red Dead Redemption 2"), Library("c", "Red Dead Redemption 2", "Cyberpunk 2077") };
            Assert.Equal(stand.Steam(libraries), GameUtils.GetSteamPath());
            // The result is joined with backslashes even though the library paths use forward
            // slashes.
            Assert.Equal(libraries[1] + "\\steamapps\\common\\Red Dead Redemption 2", GameUtils.GetGameFolder(GameConstance.GAME_RDR2));
            Assert.Equal(libraries[2] + "\\steamapps\\common\\Cyberpunk 2077", GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK));
            // No library holds "Game", yet the expected path lies under b, the first library that
            // has a steamapps/common folder.
            Assert.Equal(libraries[1] + "\\steamapps\\common\\Game", GameUtils.GetGameFolderNew("", "Game"));
            // A non-empty given path is returned unchanged.
            Assert.Equal("/given", GameUtils.GetGameFolderNew("/given", "Game"));
            // Forza's folder sits under the app's mods folder whatever Steam holds.
            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "\\mods\\forza_trigger\\", GameUtils.GetGameFolder(GameConstance.GAME_FORZA));

            // Cyberpunk appears twice, so the later /last entry wins. RDR2's entry has an empty
            // path, so RDR2 falls back to Steam library b.
            stand.LocalConfig("[{\"GameId\":1,\"GamePath\":\"/first\"},{\"GameId\":3,\"GamePath\":\"\"},{\"GameId\":1,\"GamePath\":\"/last\"}]");
            Assert.Equal("/last", GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK));
            Assert.Equal(libraries[1] + "\\steamapps\\common\\Red Dead Redemption 2", GameUtils.GetGameFolder(GameConstance.GAME_RDR2));
        }

        [Fact]
        public void MalformedLocalConfigFallsBackToSteam()
        {
            string library = Library("a", "Cyberpunk 2077");
            stand.Steam(library);
            // Truncated JSON must make the local lookup return "" rather than throw, which leaves
            // Steam to answer.
            stand.LocalConfig("[{\"GameId\":");
            Assert.Equal("", GameUtils.GetOnlyLocalGamePath(GameConstance.GAME_CYBERPUNK));
            Assert.Equal(library + "\\steamapps\\common\\Cyberpunk 2077", GameUtils.GetGameFolder(GameConstance.GAME_CYBERPUNK));
        }

        [Fact]
        public void RunningGamesAndCompanionsAreSeenByProcessName()
        {
            // The seven checks cover each game, each companion, and a direct lookup by name.
            Func<bool>[] checks = { GameUtils.IsCyberpunkRunning, GameUtils.IsCyberpunkModRunning, GameUtils.IsForzaRunning, GameUtils.IsForzaModRunning, GameUtils.IsRDR2Running, GameUtils.IsRDR2ModRunning, () => GameUtils.IsGameModRunning("RDR2Udp") };
            // Starts one process for each name the checks look for; Forza's name contains a space.
            Process[] processes = new[] { "Cyberpunk2077", "CyberpunkUDP", "ForzaHorizon 5", "ForzaDualSense", "RDR2", "RDR2Udp" }.Select(stand.Game).ToArray();
            Assert.True(Stand.Until(() => checks.All(check => check())));

            foreach (Process process in processes)
            {
                process.Kill();
            }
            Assert.True(Stand.Until(() => !checks.Any(check => check())));
        }

        [Fact]
        public void ModsAreInstalledWhereTheGameFoldersHoldThem()
        {
            string cyberpunk = Path.Combine(stand.Root, "Cyberpunk 2077");
            string rdr2 = Path.Combine(stand.Root, "Red Dead Redemption 2");
            string config = cyberpunk + "/bin/x64/plugins/cyber_engine_tweaks/mods/DualSense Support/config/DualSenseXConfig.txt";
            stand.LocalConfig("[{\"GameId\":1,\"GamePath\":\"" + cyberpunk + "\"},{\"GameId\":3,\"GamePath\":\"" + rdr2 + "\"}]");
            // Before any files exist, every install check is false.
            Assert.False(GameUtils.IsCyberModInstalled(cyberpunk));
            Assert.False(GameUtils.IsRDR2ModInstalled());
            Assert.False(GameUtils.IsGameModInstalled(config));

            // Used only to create a file at the config path.
            Stand.Sleep(config);
            Directory.CreateDirectory(rdr2 + "/DualSense");
            Assert.True(GameUtils.IsCyberModInstalled(cyberpunk));
            Assert.True(GameUtils.IsRDR2ModInstalled());
            Assert.True(GameUtils.IsGameModInstalled(config));
            // Forza counts as installed with nothing created, while Cyberpunk does not under this
            // check even though the check above sees it as installed.
            Assert.True(GameUtils.IsGameModInstalledType1(GameConstance.GAME_FORZA));
            Assert.False(GameUtils.IsGameModInstalledType1(GameConstance.GAME_CYBERPUNK));
        }

        [Fact]
        public void AnUpdateIsNeededWithoutALocalVersionOrForANewerVersionNumber()
        {
            // The result is the folder joined with the suffix; the game name does not appear in
            // it.
            string file = GameUtils.GetModVersionFullName(stand.Root, "Game", "/version.txt");
            Assert.Equal(stand.Root + "/version.txt", file);
            // A missing file or an empty one means an update is needed.
            Assert.True(GameUtils.IsGameModUpdate(file, "1.0"));
            File.WriteAllText(file, "");
            Assert.True(GameUtils.IsGameModUpdate(file, "1.0"));

            File.WriteAllText(file, "1.9\n");
            // Versions compare as numbers part by part, so 1.10 is newer than 1.9 and 1.8.5 is
            // older. The trailing newline is ignored, and an equal version needs no update.
            Assert.True(GameUtils.IsGameModUpdate(file, "1.10"));
            Assert.False(GameUtils.IsGameModUpdate(file, "1.9"));
            Assert.False(GameUtils.IsGameModUpdate(file, "1.8.5"));
        }
    }
}
