/*
 * Runs the installer's private registry writers and the separately built uninstaller against a
 * temp install folder. It checks what the uninstaller removes, what it leaves when no install is
 * registered, and how its HTTP helpers post survey and feedback data. The extern alias keeps the
 * uninstaller assembly's types apart from the installer's, since both declare Install.Utilites.
 * The tests share singletons, real HKLM and HKCU keys and the uninstaller's config file.
 */
extern alias uninstall;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Install.Utilites;
using Microsoft.Win32;
using Xunit;
using FeedBack = uninstall::Uninstall.Utilites.FeedBack;
using HttpClient = uninstall::Uninstall.Utilites.HttpAPI.HttpClient;
using CreateParameter = uninstall::Uninstall.Model.HttpAPI.CreateParameter;
using ServiceAPI = uninstall::Uninstall.Utilites.ServiceAPI;
using UninstallTool = uninstall::Install.Utilites.UninstallTool;

namespace Tests
{
    public class UninstallTests
    {
        const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SoftwareConfig.SoftwareName;
        static readonly string UserKey = @"SOFTWARE\Classes\com.calrivio." + SoftwareConfig.SoftwareName.ToLower() + ".oauthredirecturl";

        /// <summary>
        /// Recreates the registry state of a finished install: GAVersion is set through its
        /// non-public setter, InstallPath is assigned, and the private WriteRegistry and
        /// WriteUserRegistry run, the latter under "SOFTWARE\Classes" as UserKey expects.
        /// </summary>
        static void WriteAsInstaller(string installPath)
        {
            typeof(SoftwareConfig).GetProperty("GAVersion").GetSetMethod(true).Invoke(null, new object[] { "2.0.0.3" });
            InstallTool.Instance.InstallPath = installPath;
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(InstallTool).GetMethod("WriteRegistry", flags).Invoke(InstallTool.Instance, null);
            typeof(InstallTool).GetMethod("WriteUserRegistry", flags).Invoke(InstallTool.Instance, new object[] { @"SOFTWARE\Classes" });
        }

        [Fact]
        public void UninstallRemovesTheFilesAndKeysTheInstallerWrote()
        {
            // The random folder keeps runs apart, and the install folder named after the software
            // sits inside it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), SoftwareConfig.SoftwareName);
            Directory.CreateDirectory(Path.Combine(path, "bin"));
            File.WriteAllText(Path.Combine(path, SoftwareConfig.StartupExeName), "app");
            File.WriteAllText(Path.Combine(path, "bin", "lib.dll"), "lib");
            WriteAsInstaller(path);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(UninstallKey));

            var progress = new List<double>();
            UninstallTool.Instance.EventProgress = p => progress.Add(p);
            UninstallTool.Instance.Uninstall(false);

            // UninstallTool has its own InstallPath. It matches here only because it was read from
            // what WriteAsInstaller wrote; the next test, which writes only the user key, leaves
            // it null.
            Assert.Equal(path, UninstallTool.Instance.InstallPath);
            Assert.False(Directory.Exists(path));
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\calriVio\" + SoftwareConfig.SoftwareName));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UserKey));
            using (var layers = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers"))
            {
                Assert.Null(layers.GetValue(Path.Combine(path, SoftwareConfig.UninstallExeName)));
            }
        }

        [Fact]
        public void UninstallWithoutAnInstallDeletesNothing()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            // Only the user key is written, so no HKLM uninstall entry exists. The uninstaller
            // must then stop before deleting anything or reporting 100.
            InstallTool.Instance.InstallPath = path;
            typeof(InstallTool).GetMethod("WriteUserRegistry", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(InstallTool.Instance, new object[] { @"SOFTWARE\Classes" });

            var progress = new List<double>();
            UninstallTool.Instance.EventProgress = p => progress.Add(p);
            UninstallTool.Instance.Uninstall(false);

            Assert.Null(UninstallTool.Instance.InstallPath);
            Assert.DoesNotContain(100.0, progress);
            Assert.True(Directory.Exists(path));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(UserKey));
            // The key and folder this test keeps are removed by hand so later tests start clean.
            Registry.CurrentUser.DeleteSubKeyTree(UserKey);
            Directory.Delete(path, true);
        }

        [Fact]
        public void SurveyAndFeedbackArePostedToTheConfiguredServer()
        {
            var received = new ConcurrentDictionary<string, string>();
            using (var server = new LocalServer(ctx =>
            {
                using (var reader = new StreamReader(ctx.Request.InputStream))
                {
                    received[ctx.Request.Url.AbsolutePath] = reader.ReadToEnd();
                }
                return "thanks";
            }))
            {
                // ServerAddress is rewritten in the uninstaller assembly's config file and saved,
                // so that ServiceAPI posts to the local server.
                var config = ConfigurationManager.OpenExeConfiguration(typeof(ServiceAPI).Assembly.Location);
                config.AppSettings.Settings.Remove("ServerAddress");
                config.AppSettings.Settings.Add("ServerAddress", server.Url);
                config.Save();

                var answer = ServiceAPI.Submit(new Dictionary<string, string> { { "answer", "selectIndex=1%263" }, { "topic", "a b" } });
                Assert.Equal("thanks", answer.Body);
                // Each pair is split on its first '=' only, which keeps '=' inside a value. For
                // example, "answer=selectIndex=1%263" gives the key "answer" and, after one
                // decode, "selectIndex=1&3", so the encoded '&' did not split the field.
                var fields = received["/survey"].Split('&').Select(pair => pair.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => WebUtility.UrlDecode(pair[1]));
                Assert.Equal("selectIndex=1&3", fields["answer"]);
                Assert.Equal("a b", fields["topic"]);

                new FeedBack().Send(new StringBuilder("Selected: Q1,Q3"));
                // The feedback body is compared raw, so it must arrive as exactly "content="
                // followed by the text, with spaces and commas left unencoded.
                Assert.Equal("content=Selected: Q1,Q3", received["/feedback"]);
            }
        }

        [Fact]
        public void HttpClientKeepsTheBodyOfAnErrorAndNamesAFailedConnection()
        {
            using (var server = new LocalServer(ctx =>
            {
                ctx.Response.StatusCode = 404;
                return "no such page";
            }))
            {
                var error = HttpClient.Create(server.Url + "x", new CreateParameter()).GetResponst();
                // For an HTTP error, both the status name and the server's body are kept.
                Assert.Equal("NotFound", error.Status);
                Assert.Equal("no such page", error.Body);
            }

            var refused = HttpClient.Create("http://127.0.0.1:" + LocalServer.FreePort() + "/", new CreateParameter()).GetResponst();
            // With no listener, the status names the connection failure and there is no body.
            Assert.Equal("ConnectFailure", refused.Status);
            Assert.Null(refused.Body);
        }
    }
}
