/*
 * Reads and writes the LogonUI ButtonSet registry value, checks for a newer release at most once
 * every seven days, and tests whether authenticated users may write the default logon background.
 * checkUpdate saves the check time before calling isUpToDate, then runs the update notice on
 * MainWindow's dispatcher, so MainWindow.instance must exist by then. setButtonSet first tries a
 * direct registry write. If that fails, it relaunches this executable elevated with a "buttonset="
 * argument and leaves the write to that process. getText looks up UI strings for the current
 * culture.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;
using System.Globalization;
using System.Security.AccessControl;

namespace Win7LogonBackgroundChanger
{
    /// <summary>
    /// Texts, update check, logon button shadow and background rights, shared by the window and
    /// the start.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The server's trimmed answer to the last update check, such as "OUTDATED" or "BLOCK".
        /// </summary>
        public static string appVersionStatus = null;

        /// <summary>
        /// Returns true unless the server's trimmed reply is "OUTDATED" or "BLOCK", which stays in
        /// appVersionStatus; any network, HTTP or read failure counts as up to date. Only
        /// Major.Minor.Build are sent, so the revision number never affects the answer.
        /// </summary>
        public static bool isUpToDate()
        {
            bool res = true;

            try
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                string url = "http://www.developer-site.example/updates/?product=win7bg&version=" + ver.Major + "." + ver.Minor + "." + ver.Build;

                // request
                var request = (HttpWebRequest)WebRequest.Create(url);
                var response = request.GetResponse();
                var streamReader = new StreamReader(response.GetResponseStream());

                // Trimming lets a reply such as "OUTDATED" followed by a newline still match.
                string answer = streamReader.ReadToEnd().Trim();
                appVersionStatus = answer;
                if (answer == "OUTDATED" || answer == "BLOCK")
                {
                    res = false;
                }

            }
            catch (Exception)
            {
            }

            return res;
        }

        public static string getText(string t)
        {
            // The resource manager falls back through parent cultures to the neutral resources,
            // and an unknown key gives null.
            return UI.ResourceManager.GetString(t, CultureInfo.CurrentCulture);
        }

        public static void checkUpdate()
        {
            try
            {
                // If reading the stored time throws, the weekly limit is skipped and the check
                // goes ahead.
                DateTime lastCheck = Properties.Settings.Default.lastCheck;

                // For example, a check three days ago returns here, while one eight days ago goes
                // on to query the server.
                if (DateTime.Now - lastCheck < TimeSpan.FromDays(7))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            
            // The time is saved before the network call, so an offline or failed check still waits
            // another seven days.
            Properties.Settings.Default["lastCheck"] = DateTime.Now;
            Properties.Settings.Default.Save();


            if (isUpToDate())
            {
                return;
            }

            // Dispatcher.Invoke blocks until the UI thread has run the notice, which lets
            // checkUpdate run on a background thread.
            Action dlInvoke = new Action(MainWindow.instance.DisplayUpdateNotification);
            MainWindow.instance.Dispatcher.Invoke(dlInvoke);
        }

        public static int getButtonSet()
        {
            // default
            int level = 0;

            RegistryKey local = Registry.LocalMachine;
            RegistryKey key = local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.QueryValues);
            // If ButtonSet is absent, level keeps the default 0.
            int? buttonSet = (int?)key.GetValue("ButtonSet");
            if (buttonSet != null)
            {
                level = (int)buttonSet;
            }

            return level;
        }

        public static bool setButtonSet(int level)
        {
            // The direct write only succeeds when this process may write under HKEY_LOCAL_MACHINE.
            if (setButtonSetRegistry(level))
            {
                return true;
            }

            try
            {
                string currentPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

                Process p = new Process();

                p.StartInfo.FileName = currentPath;
                // The elevated copy receives an argument such as "buttonset=2".
                p.StartInfo.Arguments = "buttonset=" + level;
                // The "runas" verb makes the shell ask for administrator rights through UAC.
                p.StartInfo.Verb = "runas";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // True is returned once the child has started, without waiting for it or checking
                // whether its write worked.
                p.Start();
            }
            catch (Exception)
            {
                // Declining the elevation prompt makes Start throw, which ends up here.
                MessageBox.Show(MainWindow.instance, getText("operationCanceled"), getText("error"), MessageBoxButton.OK, MessageBoxImage.Warning);

                return false;
            }

            return true;
        }

        public static bool setButtonSetRegistry(int level)
        {
            try
            {
                RegistryKey local = Registry.LocalMachine;
                RegistryKey key = local.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.QueryValues | RegistryRights.SetValue);
                // Any failure, such as access denied, returns false so that setButtonSet can move
                // on to elevation.
                key.SetValue("ButtonSet", level, RegistryValueKind.DWord);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static bool isBackgroundChangeEnabledForEveryone()
        {
            try
            {
                string repertoireBg = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds\";

                if (!Directory.Exists(repertoireBg))
                {
                    return false;
                }

                FileSecurity backgroundFs = new FileSecurity(repertoireBg + "backgroundDefault.jpg", AccessControlSections.Access);
                // Explicit and inherited rules are both read, with identities as SIDs, so the test
                // does not depend on localized account names.
                AuthorizationRuleCollection backgroundChildArc = backgroundFs.GetAccessRules(true, true, typeof(SecurityIdentifier));

                for (int i = 0; i < backgroundChildArc.Count; i++)
                {
                    FileSystemAccessRule backgroundFsar = ((FileSystemAccessRule)backgroundChildArc[i]);
                    // S-1-5-11 is the well-known Authenticated Users SID. A rule counts only if it
                    // is an Allow rule that includes WriteData, and deny rules are not weighed.
                    if (backgroundFsar.IdentityReference.Value == "S-1-5-11" && backgroundFsar.AccessControlType == AccessControlType.Allow && (backgroundFsar.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // A missing backgroundDefault.jpg or any error while reading its security ends here as
            // false.
            return false;
        }
    }
}
