using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the current folder and the default web proxy.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Win7LogonBackgroundChanger.Tests
{
    public class UtilTests
    {
        private const string logonUIKey = @"Software\Microsoft\Windows\CurrentVersion\Authentication\LogonUI";

        [Fact]
        public void getTextHasATextForEveryKeyOfUI()
        {
            Type ui = typeof(Util).Assembly.GetType("Win7LogonBackgroundChanger.UI");
            PropertyInfo[] keys = ui.GetProperties(BindingFlags.Static | BindingFlags.NonPublic);
            int count = 0;
            foreach (PropertyInfo key in keys)
            {
                if (key.PropertyType != typeof(string))
                    continue;
                Assert.False(string.IsNullOrEmpty(Util.getText(key.Name)), key.Name);
                count++;
            }
            Assert.Equal(30, count);
        }

        [Fact]
        public void buttonSetWrittenIsReadBackAndAMissingKeyIsRefused()
        {
            // Asked first: Mono keeps handing out a key opened in this process after it is deleted.
            Registry.LocalMachine.DeleteSubKeyTree(logonUIKey, false);
            Assert.False(Util.setButtonSetRegistry(1));

            Registry.LocalMachine.CreateSubKey(logonUIKey).Close();
            try
            {
                Assert.True(Util.setButtonSetRegistry(2));
                Assert.Equal(2, Util.getButtonSet());
                Assert.True(Util.setButtonSetRegistry(1));
                Assert.Equal(1, Util.getButtonSet());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(logonUIKey);
            }
        }

        [Fact]
        public void isUpToDateFollowsTheUpdateServer()
        {
            Version v = typeof(Util).Assembly.GetName().Version;
            string current = v.Major + "." + v.Minor + "." + v.Build;
            string next = (v.Major + 1) + ".0.0";
            IWebProxy before = WebRequest.DefaultWebProxy;
            try
            {
                Assert.False(askStub(next, "0.0.0"));
                Assert.Equal("OUTDATED", Util.appVersionStatus);

                Assert.False(askStub(next, next));
                Assert.Equal("BLOCK", Util.appVersionStatus);

                Assert.True(askStub(current, "0.0.0"));

                // No server answering counts as up to date.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + freePort());
                Assert.True(Util.isUpToDate());
            }
            finally
            {
                WebRequest.DefaultWebProxy = before;
            }
        }

        private static bool askStub(string latest, string lowest)
        {
            DirectoryInfo root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            string stub = Path.Combine(root.FullName, "stubs", "update_server.py");
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + stub + "\" " + latest + " " + lowest);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process server = Process.Start(info))
            {
                try
                {
                    WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.StandardOutput.ReadLine().Trim());
                    return Util.isUpToDate();
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        private static int freePort()
        {
            System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
