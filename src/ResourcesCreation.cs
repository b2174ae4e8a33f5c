using System;
using System.IO;
using System.Reflection;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Writes the files the program needs beside it or in the temporary folder: the scripts run
    /// elevated to give or take write rights on the logon backgrounds folder, and the click sound.
    /// </summary>
    public static class ResourcesCreation
    {
        private static string backgroundsPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\oobe\\info\\backgrounds";
        }

        private static void writeCmd(string name, string commands)
        {
            // Beside the executable, where MainWindow.launchCmd runs it from.
            string cmdPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            File.WriteAllText(Path.Combine(cmdPath, name), "@echo off\r\n" + commands);
        }

        /// <summary>
        /// "enable background change.cmd": creates the backgrounds folder and gives Authenticated
        /// Users modify rights on it, inherited by its files.
        /// </summary>
        public static void createCmdFile()
        {
            string folder = "\"" + backgroundsPath() + "\"";
            writeCmd("enable background change.cmd",
                "if not exist " + folder + " mkdir " + folder + "\r\n" +
                "icacls " + folder + " /grant *S-1-5-11:(OI)(CI)M\r\n");
        }

        /// <summary>
        /// "disable background change.cmd": takes that grant away from the folder and its files.
        /// </summary>
        public static void createCmdDisableFile()
        {
            string folder = "\"" + backgroundsPath() + "\"";
            writeCmd("disable background change.cmd",
                "icacls " + folder + " /remove:g *S-1-5-11 /T\r\n");
        }

        /// <summary>
        /// Writes the embedded click sound to the temporary folder and hands it to the window's
        /// click_sound.
        /// </summary>
        public static void createSound()
        {
            string soundPath = Path.Combine(Path.GetTempPath(), "Win7LogonBackgroundChanger click.wav");
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Win7LogonBackgroundChanger.click.wav"))
            using (FileStream fs = File.Create(soundPath))
            {
                s.CopyTo(fs);
            }
            MainWindow.instance.click_sound.Source = new Uri(soundPath);
        }
    }
}
