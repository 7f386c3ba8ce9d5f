using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace DualSenseUDP.Tests
{
    /// <summary>
    /// What a test stands in for: games and companions (copies of /bin/sleep under their names), the
    /// local config file and Steam (its registry key and libraryfolders.vdf). Dispose removes them.
    /// </summary>
    sealed class Stand : IDisposable
    {
        // As GameUtils joins them to the app folder, which need not end with a separator.
        public static readonly string ConfigFolder = AppDomain.CurrentDomain.BaseDirectory + "config";
        public static readonly string ModsFolder = AppDomain.CurrentDomain.BaseDirectory + "/mods";
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dualsenseudp-" + Guid.NewGuid().ToString("N"))).FullName;
        public const string SteamKey = "SOFTWARE\\Valve\\Steam\\";
        private readonly List<Process> games = new List<Process>();

        public static string Sleep(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy("/bin/sleep", path, true);
            return path;
        }

        public Process Game(string processName)
        {
            Process game = Process.Start(Sleep(Path.Combine(Root, "games", processName)), "600");
            games.Add(game);
            return game;
        }

        public void LocalConfig(string json)
        {
            Directory.CreateDirectory(ConfigFolder + "/trigger");
            File.WriteAllText(ConfigFolder + "/trigger/localGameConfigNew.json", json);
        }

        /// <summary>
        /// Points Steam's registry key at a folder whose libraryfolders.vdf lists the libraries.
        /// </summary>
        public string Steam(params string[] libraries)
        {
            string steam = Path.Combine(Root, "steam");
            Directory.CreateDirectory(steam + "/config");
            File.WriteAllText(steam + "/config/libraryfolders.vdf", "\"libraryfolders\"\n{\n"
                + string.Concat(libraries.Select((library, i) => "\t\"" + i + "\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n")) + "}\n");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SteamKey))
            {
                key.SetValue("SteamPath", steam);
            }
            return steam;
        }

        public static bool Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        public void Dispose()
        {
            foreach (Process process in games.Concat(new[] { "CyberpunkUDP", "ForzaDualSense", "RDR2Udp" }.SelectMany(Process.GetProcessesByName)))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SteamKey))
            {
                key.DeleteValue("SteamPath", false);
            }
            foreach (string folder in new[] { Root, ConfigFolder, ModsFolder })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    /// <summary>
    /// Runs the test classes one after the other. Mono's registry keeps a deleted key's values in
    /// memory, so Steam's key is deleted once, after them all.
    /// </summary>
    [CollectionDefinition("Stand")]
    public class StandCollection : ICollectionFixture<StandCollection>, IDisposable
    {
        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Stand.SteamKey, false);
        }
    }
}
