/*
 * Main carries out one command named by its first argument, convert, write-preferences or
 * read-preferences, and does nothing for any other. read-preferences prints five lines: the three
 * shared file names, the three recent lists and the plugin display settings. The tests compare
 * these after Run has turned CRLF into LF. write-preferences sets every value to a non-default so
 * a later read shows that each one was stored.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using H3UtilityToolkit.Misc;
using H3UtilityToolkit.PluginStuffs;

namespace Dranotra.Tests
{
    /// <summary>
    /// Runs one library call in a process of its own, as Dranotra.exe runs it, so that
    /// Application.StartupPath is this folder: Halo3Map.dll lies beside it and User.config in it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            switch (args[0])
            {
                case "convert":
                    PluginManager.ConvertPlugin(args[1], Type(args[2]), args[3], Type(args[4]));
                    break;

                case "write-preferences":
                    Preferences.MainMenuFileName = args[1];
                    Preferences.MPSharedFilename = args[2];
                    Preferences.SPSharedFileName = args[3];
                    // The recent maps arrive as one argument split on '|', and each is added with
                    // 0 as its number.
                    foreach (string name in args[4].Split('|'))
                        Preferences.RecentMaps.Add(new Preferences.RecentFile(0, name));
                    Preferences.RecentImages.Add(new Preferences.RecentFile(0, args[5]));
                    Preferences.RecentMapInfos.Add(new Preferences.RecentFile(0, args[6]));
                    PluginManager.VisibleMask = NodeType.Long | NodeType.Reflexive | NodeType.Void;
                    PluginManager.ReflexiveBaseColour = Color.FromArgb(0x11223344);
                    PluginManager.ReflexiveRedShift = 1;
                    PluginManager.ReflexiveGreenShift = 2;
                    PluginManager.ReflexiveBlueShift = 3;
                    Preferences.Write();
                    break;

                case "read-preferences":
                    Preferences.Read();
                    Console.WriteLine("{0}|{1}|{2}", Preferences.MainMenuFileName, Preferences.MPSharedFilename, Preferences.SPSharedFileName);
                    foreach (var list in new[] { Preferences.RecentMaps, Preferences.RecentImages, Preferences.RecentMapInfos })
                        Console.WriteLine(string.Join("|", list.ConvertAll(r => r.Tool.Text)));
                    // The mask is ANDed with NodeType.All before printing, and the colour prints
                    // as eight hex digits of its ARGB value.
                    Console.WriteLine("{0}|{1:X8}|{2}|{3}|{4}", PluginManager.VisibleMask & NodeType.All, PluginManager.ReflexiveBaseColour.ToArgb(),
                        PluginManager.ReflexiveRedShift, PluginManager.ReflexiveGreenShift, PluginManager.ReflexiveBlueShift);
                    break;
            }
        }

        static PluginManager.PluginType Type(string name)
        {
            // Enum.Parse here is case-sensitive, so names must match the PluginType members, such
            // as "DTA", or it throws.
            return (PluginManager.PluginType)Enum.Parse(typeof(PluginManager.PluginType), name);
        }

        /// <summary>
        /// Runs Main with these arguments under Mono and returns what it printed.
        /// </summary>
        public static string Run(params string[] args)
        {
            // The test assembly runs under mono with each argument wrapped in double quotes.
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dranotra.Tests.exe"), string.Join("\" \"", args)));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // What it prints is short, so it waits in the pipe until the process ends.
                if (!process.WaitForExit(60000)) process.Kill();
                // After a timeout the process is killed and whatever it printed is still returned;
                // line endings become LF so expected strings can use \n.
                return process.StandardOutput.ReadToEnd().Replace("\r\n", "\n");
            }
        }
    }
}
