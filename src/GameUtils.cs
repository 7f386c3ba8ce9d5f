/*
 * Static helpers that find game folders, detect game and companion processes by name, start
 * companions, and check mod install and version files. For Cyberpunk and RDR2, GetGameFolder calls
 * GetSteamGamePath, which tries the app's local JSON game list first and then scans the Steam
 * library list. Forza's folder is under the app directory. Steam scanning reads SteamPath from the
 * current user's registry and reads libraryfolders.vdf line by line rather than as a structured
 * document.
 */
using DualSenseUDP;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;


public class GameUtils
{

    /// <summary>
    /// Returns "" when the Steam key is absent and null when the key has no SteamPath value.
    /// Directory.Exists is false for both, so callers treat either as "Steam not found".
    /// </summary>
    public static string GetSteamPath()
    {
        RegistryKey key =
            Registry.CurrentUser.OpenSubKey("SOFTWARE\\Valve\\Steam\\");
        if (key != null)
        {
            return (string)key.GetValue("SteamPath");
        }
        return "";
    }

    public static bool IsCyberpunkRunning()
    {
        return Process.GetProcessesByName("Cyberpunk2077").Length > 0;
    }

    public static bool IsCyberpunkModRunning()
    {
        return Process.GetProcessesByName("CyberpunkUDP").Length > 0;
    }


    public static bool IsCyberModInstalled(string GamePath)
    {
        return File.Exists(GetGameFolder(GameConstance.GAME_CYBERPUNK) + "\\bin\\x64\\plugins\\cyber_engine_tweaks\\mods\\DualSense Support" + "\\config\\DualSenseXConfig.txt");
    }

    public static bool IsRDR2ModInstalled()
    {
        return Directory.Exists(GetGameFolder(GameConstance.GAME_RDR2) + "\\DualSense");
    }

    /// <summary>
    /// True if a process exists under any of the four Forza names, which include ForzaHorizon5 both
    /// with and without a space before the 5.
    /// </summary>
    public static bool IsForzaRunning()
    {
        return Process.GetProcessesByName("ForzaHorizon 5").Length + Process.GetProcessesByName("ForzaHorizon4").Length
            + Process.GetProcessesByName("ForzaHorizon5").Length + Process.GetProcessesByName("ForzaMotorsport7").Length > 0;
    }

    public static bool IsForzaModRunning()
    {
        return Process.GetProcessesByName("ForzaDualSense").Length > 0;
    }

    public static bool IsRDR2Running()
    {
        return Process.GetProcessesByName("RDR2").Length > 0;
    }

    public static bool IsRDR2ModRunning()
    {
        return Process.GetProcessesByName("RDR2Udp").Length > 0;
    }
    public static bool IsGameModRunning(string ProcessName)
    {
        return Process.GetProcessesByName(ProcessName).Length > 0;
    }

    /// <summary>
    /// The path must contain a backslash. The working directory is everything before the last one,
    /// and Substring throws before the try if there is none. Start failures are swallowed, so the
    /// returned Process may never have started; callers that later call Kill on it catch the
    /// resulting exception.
    /// </summary>
    internal static Process StartGameMod(string path, bool startNewProcess)
    {
        Console.WriteLine(path);
        Process proc = new Process();
        proc.EnableRaisingEvents = true;
        proc.StartInfo.FileName = path;
        proc.StartInfo.WorkingDirectory = path.Substring(0,path.LastIndexOf("\\"));
        proc.StartInfo.UseShellExecute = true;
        proc.StartInfo.CreateNoWindow = true;
        proc.StartInfo.Arguments = "7878";
        try
        {
            proc.Start();
        }
        catch (Exception e)
        {
        }

        return proc;
    }

    /// <summary>
    /// Cyberpunk and RDR2 resolve through the local config or Steam. Forza uses a fixed folder
    /// under the app directory that ends in a backslash. Any other id gives "".
    /// </summary>
    public static string GetGameFolder(int game)
    {
        if (game == GameConstance.GAME_CYBERPUNK)
        {
            return GetSteamGamePath(game);
        }
        else if (game == GameConstance.GAME_RDR2)
        {
            return GetSteamGamePath(game);
        }
        else if (game == GameConstance.GAME_FORZA)
        {
            return AppDomain.CurrentDomain.BaseDirectory + "\\mods\\forza_trigger\\" ;
        }
        return "";
    }

    /// <summary>
    /// An explicit GamePath wins. Otherwise the result is the Steam common folder, a backslash, and
    /// then SteamGameName.
    /// </summary>
    public static string GetGameFolderNew(string GamePath,string SteamGameName)
    {
        if (string.IsNullOrEmpty(GamePath))
        {
            return GetDSXPathBySteam() + "\\" + SteamGameName;
        }
        return GamePath;
    }

    public static string GetGameModInstallFolder(int game)
    { 
        if (game == GameConstance.GAME_FORZA)
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        return "";
    }


    /// <summary>
    /// Returns the first library whose steamapps\common folder exists. If none exists, it returns
    /// the last candidate built rather than "". It returns "" only when Steam or the vdf file is
    /// missing or the file has no path lines.
    /// </summary>
    private static string GetDSXPathBySteam()
    {
        string steamPath = GetSteamPath();
        string dsxPath = "";
        if (Directory.Exists(steamPath))
        {
            string libraryFolders = steamPath + "\\config\\libraryfolders.vdf";
            if (File.Exists(libraryFolders))
            {
                string[] lines = File.ReadAllLines(libraryFolders);
                foreach (string line in lines)
                {
                    if (line.Contains("\"path\""))
                    {
                        // In a line such as "path"<tab><tab>"D:\Lib", splitting on double quotes
                        // gives whitespace, path, whitespace, and then the value at index 3.
                        string path = line.Split('"')[3];
                        dsxPath = path + "\\steamapps\\common";
                        if (Directory.Exists(dsxPath))
                        {
                            break;
                        }
                    }
                }
            }
        }
        return dsxPath;
    }

    

    /// <summary>
    /// The local config takes priority over Steam, and an empty local entry counts as absent.
    /// </summary>
    private static string GetSteamGamePath(int game)
    {
        //优先本地游戏文件夹
        string GamePath = GetOnlyLocalGamePath(game);
        if (string.IsNullOrEmpty(GamePath))
        {
            GamePath = GetOnlySteamGamePath(game);
        }
        Console.WriteLine("GameUtils DSXPath:" + GamePath);
        return GamePath;
    }

    /// <summary>
    /// Reads config\trigger\localGameConfigNew.json under the app directory, creating the folder if
    /// absent. With several matching GameId entries, the last one wins. No match, or a file that
    /// deserializes to null or is malformed, gives an empty string.
    /// </summary>
    public static string GetOnlyLocalGamePath(int game)
    {
        string GamePath = "";
        string localGameConfigFileName = "localGameConfigNew.json";
        string appLocalConfigPath = AppDomain.CurrentDomain.BaseDirectory + "config\\trigger\\";
        string localGameConfigPath = appLocalConfigPath + localGameConfigFileName;
        if (!Directory.Exists(appLocalConfigPath))
        {
            Directory.CreateDirectory(appLocalConfigPath);
        }

        GameListTriggerModel[] gameListModelArray = null;
        if (File.Exists(localGameConfigPath))
        {
            try
            {
                gameListModelArray = JsonConvert.DeserializeObject<GameListTriggerModel[]>(File.ReadAllText(localGameConfigPath));
                foreach (GameListTriggerModel model in gameListModelArray)
                {
                    if (model.GameId == game) {
                        GamePath = model.GamePath;
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        return GamePath;
    }


    /// <summary>
    /// Only Cyberpunk and RDR2 have folder names here, so any other id leaves configPath empty and
    /// gives "". Unlike GetDSXPathBySteam, a library without the game folder is skipped, so a miss
    /// also gives "".
    /// </summary>
    public static string GetOnlySteamGamePath(int game)
    {
        string dsxPath = "";
        string steamPath = GetSteamPath();
        if (Directory.Exists(steamPath))
        {
            string libraryFolders = steamPath + "\\config\\libraryfolders.vdf";
            if (File.Exists(libraryFolders))
            {
                string[] lines = File.ReadAllLines(libraryFolders);
                string configPath = "";
                foreach (string line in lines)
                {
                    if (line.Contains("\"path\""))
                    {
                        string path = line.Split('"')[3];

                        if (game == GameConstance.GAME_CYBERPUNK)
                        {
                            configPath = path + "\\steamapps\\common";
                            configPath += "\\Cyberpunk 2077";
                        }
                        else if (game == GameConstance.GAME_RDR2)
                        {
                            configPath = path + "\\steamapps\\common";
                            configPath += "\\Red Dead Redemption 2";
                        }
                        if (!string.IsNullOrEmpty(configPath))
                        {
                            if (Directory.Exists(configPath))
                            {
                                dsxPath = configPath;
                                break;
                            }
                        }
                    }
                }
            }
        }
        return dsxPath;
    }

    public static bool IsGameModInstalled(string GameModInstallFilePath)
    {
        return File.Exists(GameModInstallFilePath);
    }

    /// <summary>
    /// GetGameModInstallFolder returns "" for every id except Forza, and Directory.Exists("") is
    /// false, so only Forza can return true.
    /// </summary>
    public static bool IsGameModInstalledType1(int GameId)
    {
        return Directory.Exists(GetGameModInstallFolder(GameId));
    }

    /// <summary>
    /// True when the local version file is missing or empty, or when remoteVersion is a newer
    /// version number than its first line: remote "1.10" against local "1.9" gives true.
    /// </summary>
    public static bool IsGameModUpdate(string localVersionFile, string remoteVersion)
    {
         
        if (!File.Exists(localVersionFile))
        {
            return true;
        }
        StreamReader sr = new StreamReader(localVersionFile);
        string localVersion = sr.ReadLine();
        sr.Close();
        // new Version needs at least major.minor, so a one-part string such as "2" throws
        // ArgumentException, which is not caught here.
        if (string.IsNullOrEmpty(localVersion) || new Version(remoteVersion) > new Version(localVersion))
        {
            return true;
        }
       return false;
    }

    /// <summary>
    /// Plain concatenation with no separator: GamePath C:\Games\X with VersionName version.txt
    /// gives C:\Games\Xversion.txt. VersionName must therefore start with a backslash unless the
    /// folder ends with one.
    /// </summary>
    public   static string GetModVersionFullName(string GamePath,string SteamGameName,string VersionName)
    {
        return GetGameFolderNew(GamePath, SteamGameName) + VersionName;
    }
}
