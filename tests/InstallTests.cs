/*
 * Runs the installer's utilities against real resources: a local HTTP server, the 7z command, a
 * spawned process and the file system. The download test rewrites the installer's settings file
 * before asking DownloadManager for addresses. Non-public InstallTool members are reached by
 * reflection. The process test relies on /bin/sleep and chmod, so it expects a Unix-like host.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using Install.Utilites;
using Xunit;

namespace Tests
{
    public class InstallTests
    {
        [Fact]
        public void DownloadManagerTakesTheSettingsInOrderAndFetchesWithProgress()
        {
            using (var server = new LocalServer(ctx =>
            {
                // Every path except /en/package.7z gets 404, so the first address in the setting
                // fails and only the second, with {0} filled in, succeeds.
                if (ctx.Request.Url.AbsolutePath != "/en/package.7z")
                {
                    ctx.Response.StatusCode = 404;
                    return "missing";
                }
                return new string('x', 300000);
            }))
            {
                var config = ConfigurationManager.OpenExeConfiguration(typeof(DownloadManager).Assembly.Location);
                // Removing the key first leaves the setting holding only the two addresses added
                // next.
                config.AppSettings.Settings.Remove("DownloadUrls");
                // The space after ';' checks the Trim in getTurnUrlList, and {0} checks the
                // language substitution: "{0}/package.7z" becomes "en/package.7z".
                config.AppSettings.Settings.Add("DownloadUrls", server.Url + "gone.7z; " + server.Url + "{0}/package.7z");
                config.Save();

                var manager = new DownloadManager();
                string[] urls = manager.getTurnUrlList("en");
                Assert.Equal(new[] { server.Url + "gone.7z", server.Url + "en/package.7z" }, urls);

                string file = Path.GetTempFileName();
                // The 404 makes GetResponse throw WebException, which DownloadFile lets through.
                Assert.Throws<WebException>(() => manager.DownloadFile(urls[0], file, null));

                var percents = new List<double>();
                Assert.True(manager.DownloadFile(urls[1], file, (percent, received, speed, text) => percents.Add(percent)));
                // The last percent is 300000 * 100 / 300000 = 100 only when the response announces
                // its length; with no length, DownloadFile reports 0.
                Assert.Equal(100, percents[percents.Count - 1]);
                Assert.Equal(300000, new FileInfo(file).Length);
                File.Delete(file);
            }
        }

        [Fact]
        public void ZipExtractsAnArchiveWithThe7zBesideTheProgram()
        {
            string work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(work, "in"));
            File.WriteAllText(Path.Combine(work, "in", "app.txt"), "payload");
            using (var p = Process.Start(new ProcessStartInfo("7z", "a package.7z ./in/app.txt") { WorkingDirectory = work, UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }

            string target = Path.Combine(work, "out");
            Directory.CreateDirectory(target);
            // ReleasseResource is non-public, so reflection with instance and non-public flags is
            // needed to call it.
            var release = typeof(InstallTool).GetMethod("ReleasseResource", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True((bool)release.Invoke(InstallTool.Instance, new object[] { "7z.exe", target }));
            Assert.True((bool)release.Invoke(InstallTool.Instance, new object[] { "setup.ico", target }));
            // The released 7z.exe must match byte for byte the copy in the test's base directory.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe")), File.ReadAllBytes(Path.Combine(target, "7z.exe")));
            Assert.True(File.Exists(Path.Combine(target, "setup.ico")));

            var zip = new ZIP_7z();
            Assert.True(zip.DeCompress(Path.Combine(work, "package.7z"), target, 1));
            Assert.Equal("payload", File.ReadAllText(Path.Combine(target, "app.txt")));

            // A missing archive gives false rather than an exception.
            Assert.False(zip.DeCompress(Path.Combine(work, "none.7z"), target, 1));
            Directory.Delete(work, true);
        }

        [Fact]
        public void StopAllRelateExeStopsTheNamedProcess()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "stoptestproc");
            // Copying sleep under a fresh name means StopAllRelateExe matches only this process
            // when it looks up "stoptestproc".
            File.Copy("/bin/sleep", exe);
            using (var chmod = Process.Start("chmod", "+x " + exe)) chmod.WaitForExit();
            using (var process = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false }))
            {
                Assert.True(ProcessManager.StopAllRelateExe("stoptestproc"));
                // The process sleeps for 60 seconds, so exiting within 5 seconds shows that
                // StopAllRelateExe ended it.
                Assert.True(process.WaitForExit(5000));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SoftwareConfigChoosesAWritableFolderNamedForTheProgram()
        {
            // The assertions below require the path to end in Company and then SoftwareName, and
            // the folder to exist once the property is read.
            string path = SoftwareConfig.Instance.DefaultInstallPath;
            Assert.EndsWith(Path.Combine(SoftwareConfig.Company, SoftwareConfig.SoftwareName), path);
            Assert.True(Directory.Exists(path));
        }
    }
}
