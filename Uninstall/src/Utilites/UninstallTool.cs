/*
 * Removes an installed copy of the application. It finds the install folder from the machine-wide
 * uninstall entry, then deletes shortcuts, registry entries and files while reporting progress
 * through EventProgress. Uninstall drives the whole sequence. CheckIfInstalled fills the shared
 * InstallPath that later steps read, so it must run first. Shortcut, registry and final
 * folder-delete failures are logged and passed to GA4Service.Tracing as Uninstall_SW exceptions
 * rather than thrown. The class is a lazily created singleton, and progress callbacks run on the
 * thread that calls Uninstall.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Win32;
using Install.Extensions;
using Uninstall.Utilites.Tracing;
using Uninstall.Utilites.Tracing.Enum;

namespace Install.Utilites
{
    class UninstallTool
    {
        public string InstallPath { get; set; }

        private static UninstallTool _instance = null;

        private static object _lockInit = new object();

        public Action<double> EventProgress;

        private UninstallTool() { }

        public static UninstallTool Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new UninstallTool();
                    }
                }
                return _instance;
            }
        }

        public event Action<string> EventLog;

        /// <summary>
        /// Progress value at which the timed lead-in ends and per-file deletion progress begins.
        /// </summary>
        private double deleteStartProgress = 20;

        public void Uninstall(bool fromInstall)
        {
            if (fromInstall)
            {
                LogMessage.Write("uninstall older app");
            }
            else
            {
                LogMessage.Write("uninstalling......");
            }

            CheckIfInstalled();

            // Called from the installer with no existing install folder, it returns at once and
            // raises no progress, since there is no older copy to remove.
            if (fromInstall && !InstallPath.EXTDirectoryExists())
            {
                return;
            }

            LogMessage.Write("install path: " + InstallPath);

            // With nothing to delete, progress still steps from 0 to 99 with random 1–49 ms
            // pauses, so the UI shows a full run; 100 is not sent here.
            if (String.IsNullOrEmpty(InstallPath) || !Directory.Exists(InstallPath))
            {
                for (int p = 0; p < 100; p++)
                {
                    Thread.Sleep(new Random().Next(1, 50));
                    EventProgress?.Invoke(p);
                }
                return;
            }

            {
                // Lead-in: 20 steps of 50 ms raise progress from 1 to 20, about one second, before
                // any deletion starts.
                double progress = 0;
                while (progress < deleteStartProgress)
                {
                    Thread.Sleep(50);
                    progress += 1;
                    EventProgress?.Invoke(progress);
                }
            }

            LogMessage.Write("delete shortcut......");
            DeleteLnk();
            LogMessage.Write("remove registry......");
            DeleteRegistry();
            DeleteUserRegistry("SOFTWARE\\Classes");
            LogMessage.Write("delete files......");
            DeleteInstallPath();

            LogMessage.Write("uninstall finished");
        }

        public void CheckIfInstalled()
        {
            try
            {
                // Reads InstallLocation from the uninstall key named after the software through
                // WRegistry. A missing key or value sets InstallPath to null, while an exception
                // leaves it unchanged.
                var reg = WRegistry.Open(RegistryHive.LocalMachine);
                var key = reg.OpenKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + SoftwareConfig.SoftwareName);
                var installLocation = key?.GetValue("InstallLocation");
                InstallPath = installLocation?.ToString();
            }
            catch (Exception ex)
            {
            }
        }

        private void DeleteLnk()
        {
            try
            {
                // An exception from any of these deletes skips the ones after it and is reported
                // as one exception.
                DeleteDirectory(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "calriVio", SoftwareConfig.SoftwareName));

                DeleteFile(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), SoftwareConfig.SoftwareName + ".lnk"));

                DeleteFile(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), SoftwareConfig.SoftwareName + ".lnk"));
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete lnk: " + ex.Message);
                //卸载失败
                GA4Service.Tracing(EventCategory.Uninstall_SW, EventAction.Exception, "lnk:" + ex.Message);
            }
        }

        private void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            Directory.Delete(path, true);
        }

        private void DeleteRegistry()
        {
            try
            {
                var reg = WRegistry.Open(RegistryHive.LocalMachine);

                var companyKey = reg.OpenKey(@"SOFTWARE\calriVio");
                companyKey?.DeleteSubKeyTree(SoftwareConfig.SoftwareName);

                var uninstallKey = reg.OpenKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                uninstallKey?.DeleteSubKeyTree(SoftwareConfig.SoftwareName);

                var layersKey = reg.OpenKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers");
                // Removes compatibility-layer values named by the full paths of the startup exe
                // and uninstall.exe under InstallPath.
                layersKey?.DeleteValue(Path.Combine(InstallPath, SoftwareConfig.StartupExeName));
                layersKey?.DeleteValue(Path.Combine(InstallPath, "uninstall.exe"));
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete registry: " + ex.Message);
                //卸载失败
                GA4Service.Tracing(EventCategory.Uninstall_SW, EventAction.Exception, "registry:" + ex.Message);
            }
        }

        private void DeleteUserRegistry(string name)
        {
            try
            {
                var reg = WRegistry.Open(RegistryHive.CurrentUser);
                var sub = reg.OpenOrCreateKey(name);
                // Targets the per-user key tree named after the software in lower case under the
                // given path.
                sub?.DeleteSubKeyTree("com.calrivio." + SoftwareConfig.SoftwareName.ToLower() + ".oauthredirecturl");
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete user registry: " + ex.Message);
                //卸载失败
                GA4Service.Tracing(EventCategory.Uninstall_SW, EventAction.Exception, "registry: " + ex.Message);
            }
        }

        private void DeleteInstallPath()
        {
            if (String.IsNullOrEmpty(InstallPath) || !Directory.Exists(InstallPath))
            {
                return;
            }
            // Running executables from the install folder are ended first, so their files can be
            // deleted.
            CheckRunningExe();

            var files = Directory.GetFiles(InstallPath, "*.*", SearchOption.AllDirectories);
            LogMessage.Write(string.Format("delete file count: {0}", files.Length));

            double progress = deleteStartProgress;
            // Spreads progress from 20 to 99 over the files: 79 files give a step of 1 and report
            // 21 to 99, and 158 files give 0.5 with values truncated to int. With no files the
            // step is infinite, but the loop never runs.
            double step = (99 - deleteStartProgress) / files.Length;

            foreach (var f in files)
            {
                // A failed delete tries to end a process running from that path, then retries
                // once; the retry's result is not checked.
                if (DeleteFile(f))
                {

                }
                else if (KillProcess(f))
                {
                    DeleteFile(f);
                }
                progress += step;
                EventProgress?.Invoke((int)progress);
            }

            EventProgress?.Invoke(100);
            // Pauses 1 to 2 s after reporting 100, then removes the folder tree itself, including
            // any files the loop could not delete.
            Thread.Sleep(new Random().Next(1000, 2000));


            try
            {
                Directory.Delete(InstallPath, true);
            }
            catch (Exception ex)
            {
                GA4Service.Tracing(EventCategory.Uninstall_SW, EventAction.Exception, "delete file:" + ex.Message);

                LogMessage.Write("delete " + InstallPath + " ex: " + ex.Message);
            }
        }

        private void CheckRunningExe()
        {
            var files = Directory.GetFiles(InstallPath, "*.exe", SearchOption.AllDirectories);
            foreach (var f in files)
            {
                KillProcess(f);
            }
        }

        private bool KillProcess(string file)
        {
            bool IsEnded = false;

            try
            {
                var myselfID = Process.GetCurrentProcess().Id;

                // Only paths ending in .exe (case-sensitive) are matched to processes, by file
                // name without its extension.
                if (file.EndsWith(".exe"))
                {
                    var arr = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(file));
                    var list = new List<int>();
                    foreach (var p in arr)
                    {
                        // Skips this process and any id already ended; the list holds the ids
                        // killed during this call.
                        if (p.Id == myselfID || list.FirstOrDefault(item => item == p.Id) != 0)
                        {
                            continue;
                        }
                        try
                        {
                            // Matches only a process whose main module path equals the file,
                            // ignoring case, so a same-named program elsewhere keeps running.
                            if (!p.Modules[0].FileName.Equals(file, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            p.Kill();
                            list.Add(p.Id);
                            IsEnded = true;
                        }
                        catch (Exception ex)
                        {
                            // A failure reading a module or killing a process is reported through
                            // EventLog, stops the scan and returns false, even if an earlier match
                            // was ended.
                            EventLog?.Invoke(ex.Message);
                            IsEnded = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage.Write("end <" + Path.GetFileNameWithoutExtension(file) + ">: " + ex.Message);
            }
            return IsEnded;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        private bool DeleteFile(string file)
        {
            // EventLog receives the Deleted message before the attempt, so it is raised for failed
            // deletes too.
            if (EventLog != null)
                EventLog("Deleted: " + file);
            bool isDeleted = false;
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                // A file that does not exist counts as deleted.
                isDeleted = true;
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete <" + file + ">: " + ex.Message);
            }
            return isDeleted;
        }
    }
}
