/*
 * Runs the installer's download-and-install flow through one shared instance. DownloadInstall
 * first runs the OS-version and existing-install checks on the UI thread. ExcuteDownloadInstall
 * then makes sure the x64 VC++ runtime is present, empties the default install folder and
 * downloads a 7z archive, trying a list of URLs in order. It extracts the archive and shows either
 * the success view or the failed view. Install then takes the chosen folder, moves the extracted
 * files there with rollback on failure, writes registry entries, creates shortcuts and launches
 * the application. InstallPath is the state these steps share, so Install needs it already set by
 * a download run.
 */
using Install.Extensions;
using Install.View;
using Install.ViewModel;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using File = System.IO.File;

namespace Install.Utilites
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance comes from Instance.
    /// </summary>
    internal class InstallTool
    {
        /// <summary>
        /// Lock used only by Instance, so that only one thread creates the instance.
        /// </summary>
        private static object _lockInit = new object();
        private static InstallTool _instance;
        /// <summary>
        /// Becomes true after a download round fails. Later DownloadOrder runs then report each
        /// attempt as download_http_backup instead of download_http.
        /// </summary>
        private bool hasFailed = false;
        /// <summary>
        /// URL being tried right now. DownloadOrder sets it before each attempt.
        /// </summary>
        internal string _curentUrl;
        /// <summary>
        /// Result of the latest download round. ExcuteDownloadInstall resets it to false before
        /// each round.
        /// </summary>
        private bool downloadSuccess;
        /// <summary>
        /// Receives only the percentage from DownloadProgress. It is invoked directly, so a handler
        /// needs to be attached before a download starts.
        /// </summary>
        public event Action<double> EventProgress;
        /// <summary>
        /// Target folder. ExcuteDownloadInstall sets it to the default, Install may replace it, and
        /// the registry, shortcut and launch steps read it.
        /// </summary>
        public string InstallPath { set; get; }
        /// <summary>
        /// 安装成功
        /// </summary>
        public bool IsInstallSuccess { set; get; } = false;

        /// <summary>
        /// Starts an empty rollback list and computes a per-instance folder path under
        /// LocalApplicationData\Temp. The folder itself is not created here.
        /// </summary>
        private InstallTool()
        {
            _rollBackList = new List<RollBackModel>();
            // The "N" format gives 32 hex digits without hyphens, so each instance gets a distinct
            // folder name.
            _backupFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", Guid.NewGuid().ToString("N"));
        }

        public static InstallTool Instance
        {
            get
            {
                // Double-checked locking. The outer test skips the lock once the instance exists.
                // The inner test stops a thread that waited on the lock from creating a second
                // instance.
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                        {
                            _instance = new InstallTool();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// 下载或安装
        /// </summary>
        /// <param name="isRetry">是否重试</param>
        public void DownloadInstall(bool isRetry)
        {
            // Any exception from the checks or the download is reported as download_fail and
            // switches to the failed view.
            try
            {
                // Written inside the lambda. Dispatcher.Invoke is synchronous, so the value is
                // final when it is read below.
                bool isContinue = false;
                // The checks may open modal dialogs, so they run on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    //校验系统版本是否支持
                    bool isSupportVersion = CheckSystemVersionIsSupport();
                    if (!isSupportVersion)
                    {
                        return;
                    }

                    // If the application's process is running, the user is asked to confirm.
                    // Otherwise an existing uninstall registry entry triggers a replace prompt.
                    // Cancel at either prompt ends the flow.
                    Process[] pros = Process.GetProcessesByName("FocuSee");
                    if (pros.Length > 0)
                    {
                        string strMsg = string.Format(LanguageTool.GetResourceString("SoftwareRunning_Tip"), "FocuSee");
                        bool isSuccess = Tools.OpenWindowDialog("", strMsg, Tools.DialogButtonType.OKCancel);
                        if (!isSuccess)
                        {
                            return;
                        }

                    }
                    else if (this.CheckSoftExist("FocuSee"))
                    {
                        string strMsg = string.Format(LanguageTool.GetResourceString("Alert_Existed_Should_Replace"), "FocuSee");
                        bool isSuccess = Tools.OpenWindowDialog("", strMsg, Tools.DialogButtonType.OKCancel);
                        if (!isSuccess)
                        {
                            // Only a cancel at the replace prompt is tracked, with the label
                            // software_exist.
                            TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                                TraceModule.Enum.EventAction.cancel,
                                                                                "software_exist");
                            return;
                        }
                    }
                    isContinue = true;
                });
                // An unsupported OS or a declined prompt ends here. The flag is set and the main
                // window closes, and nothing is downloaded.
                if (!isContinue)
                {
                    InstallTool.Instance.IsInstallSuccess = true;
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Application.Current.MainWindow.Close();
                    });
                    return;
                }

                // Runs on the calling thread, not the dispatcher. Only the short dialog work above
                // blocks the UI.
                ExcuteDownloadInstall(isRetry);
            }
            catch (Exception ex)
            {
                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                    TraceModule.Enum.EventAction.download_fail,
                                                                    $"download_result=failed#error={ex}");
                InstallFailed(true);
            }
        }

        /// <summary>
        /// 判断系统版本是否支持
        /// </summary>
        /// <returns></returns>
        private bool CheckSystemVersionIsSupport()
        {
            // Supported means major version 10 or later. Environment.OSVersion can report a lower
            // version to applications not manifested for newer Windows. So a major below 10 is
            // checked again against the WMI Version string. Example: OSVersion gives 6.2 and WMI
            // gives "10.0.19045", so the parsed major is 10 and the OS is supported.
            bool isSupport = false;
            string sysVersion = "";
            try
            {
                Version version = Environment.OSVersion.Version;
                sysVersion = version.Major.ToString() + "." + version.Minor.ToString();
                if (version.Major >= 10)
                {
                    isSupport = true;
                }
                else
                {
                    sysVersion = GetOSInfo("Version");
                    Version newVersion;
                    // A WMI string that cannot be parsed, including the empty string GetOSInfo
                    // returns on error, is treated as supported.
                    if (!Version.TryParse(sysVersion, out newVersion))
                    {
                        isSupport = true;
                    }
                    else
                    {
                        if (newVersion.Major >= 10)
                        {
                            isSupport = true;
                        }
                    }
                }
                LogMessage.Write("os version: " + sysVersion);
            }
            catch (Exception ex)
            {
                // An exception here leaves isSupport false, so the unsupported dialog is shown.
                LogMessage.Write("get os version failed: " + ex.Message);
            }
            if (!isSupport)
            {
                // Example: a 64-bit system reporting 6.1 yields "win7_64", so the tracked label is
                // no_support_system_win7_64. The OK-only dialog follows.
                string winName = GetWindowVersionName(sysVersion);
                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                    TraceModule.Enum.EventAction.cancel,
                                                                    "no_support_system_" + winName);
                Tools.OpenWindowDialog("", LanguageTool.GetResourceObject("Install_Error_NotSupportVersion")?.ToString(), Tools.DialogButtonType.OK);
            }

            return isSupport;
        }

        private string GetWindowVersionName(string name)
        {
            // The result is built as "win" + release name + "_64" or "_32". A version not matched
            // by the switch adds no release name, so the result is, for example, "win_64".
            string result = "win";
            try
            {
                OperatingSystem osInfo = Environment.OSVersion;
                Version Version = osInfo.Version;
                switch (osInfo.Platform)
                {
                    // The 9x family is told apart by the minor version: 0, 10 and 90.
                    case PlatformID.Win32Windows:
                        {
                            // Test for the Windows 95, 98, or Me.
                            switch (Version.Minor)
                            {
                                case 0:
                                    result += "95";
                                    break;

                                case 10:
                                    if (Version.Revision.ToString() == "2222A")
                                    {
                                        result += "98SE";
                                    }
                                    else
                                    {
                                        result += "98";
                                    }
                                    break;

                                case 90:
                                    result += "Me";
                                    break;
                            }
                        }
                        break;

                    case PlatformID.Win32NT:
                        {
                            // Test for the Windows NT product family.
                            Version = new Version(GetOSInfo("Version"));
                            switch (Version.Major)
                            {
                                case 3:
                                    result += "NT 3.51";
                                    break;

                                case 4:
                                    result += "NT 4.0";
                                    break;

                                case 5:
                                    {
                                        if (Version.Minor == 0)
                                        {
                                            result += "2000";
                                        }
                                        else
                                        {
                                            result += "XP";
                                        }
                                    }
                                    break;
                                case 6:
                                    // Any 6.x minor version above 2 is reported as 8.1.
                                    if (Version.Minor == 0)
                                    {
                                        result += "Vista";
                                    }
                                    else if (Version.Minor == 1)
                                    {
                                        result += "7";
                                    }
                                    else if (Version.Minor == 2)
                                    {
                                        result += "8";
                                    }
                                    else
                                    {
                                        result += "8.1";
                                    }
                                    break;

                                case 10:
                                    // Windows 11 keeps major 10 and is recognised by build 22000
                                    // or later. For example, "10.0.22631" gives "win11".
                                    if (Version.Build >= 22000)
                                    {
                                        result += "11";
                                    }
                                    else
                                    {
                                        result += "10";
                                    }
                                    break;
                            }
                        }
                        break;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    result += "_64";
                }
                else
                {
                    result += "_32";
                }
            }
            catch (Exception)
            {
                LogMessage.Write("os version get error!");
            }


            return result;
        }

        /// <summary>
        /// 判断软件是否已经安装
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool CheckSoftExist(string name)
        {
            // Returns true when opening the uninstall key and then its empty subpath completes
            // without throwing. Any exception counts as not installed.
            bool isExist = false;
            try
            {
                string key = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FocuSee";

                var reg = WRegistry.Open(RegistryHive.LocalMachine).OpenKey(key);
                reg.OpenKey(string.Empty);
                isExist = true;
            }
            catch
            {
                isExist = false;
            }

            return isExist;
        }

        /// <summary>
        ///获取操作系统信息
        /// </summary>
        /// <param name="key"></param> SystemDirectory：系统文件路径。FreePhysicalMemory：返回内存使用情况
        /// <returns></returns>
        private static string GetOSInfo(string key)
        {
            // Reads the named property of the first Win32_OperatingSystem instance as a string. If
            // the query or the property read fails, the error is traced and "" is returned.
            string osInfo = "";
            try
            {
                ManagementClass osMC = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection osMOC = osMC.GetInstances();
                if (osMOC != null)
                {
                    foreach (ManagementObject mo in osMOC)
                    {
                        try
                        {
                            osInfo = mo[key].ToString();
                        }
                        catch (Exception e1)
                        {
                            Trace.TraceError(string.Format("GetOSInfo {0} Exception:{1}", key, e1.ToString()));
                        }
                        // Only the first instance is read. The break also runs after a failed
                        // property read.
                        break;
                    }
                }
            }
            catch (Exception e2)
            {
                Trace.TraceError(string.Format("GetOSInfo {0} Exception:{1}", key, e2.ToString()));
            }

            return osInfo;
        }

        /// <summary>
        /// 检查VC++ Redistributable for Visual Studio 2015 是否已经安装。
        /// </summary>
        /// <returns></returns>
        private bool CheckVCEnviorment()
        {
            // The runtime counts as installed when the x64 runtime key under WOW6432Node gives
            // back a wrapper whose Registry is non-null.
            var reg = WRegistry.Open(RegistryHive.LocalMachine);
            var tmp = reg.OpenKey("SOFTWARE");
            var vcenv64 = reg.OpenKey("Software\\\\WOW6432Node\\\\Microsoft\\\\VisualStudio\\\\14.0\\\\VC\\\\Runtimes\\\\x64");
            return vcenv64.Registry != null;
        }
        /// <summary>
        /// 下载VC++ Redistributable for Visual Studio 2015.
        /// </summary>
        private void DownloadVCEnvir()
        {
            string webdltarget = @"https://download.microsoft.com/download/9/3/F/93FCF1E7-E6A4-478B-96E7-D4B285925B00/vc_redist.x64.exe";
            // A GUID in the temp file name keeps repeated runs from clashing over the same file.
            string fileTarget = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vc_redist_" + Guid.NewGuid().ToString("N") + ".exe");

            using (WebClient wc = new WebClient())
            {
                // Blocking download. An exception here propagates to DownloadInstall's catch and
                // ends in the failed view.
                wc.DownloadFile(webdltarget, fileTarget);
            }
            // The runtime installer is run through a hidden cmd.exe with all three streams
            // redirected.
            Process cmd = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };
            cmd.Start();
            // /q runs the redistributable silently and /norestart stops it from rebooting the
            // machine.
            cmd.StandardInput.WriteLine("\"" + fileTarget + "\"   /q /norestart");
            // Closing stdin lets cmd exit after this one command.
            cmd.StandardInput.Close();
            // Blocks until cmd closes its output. This means the installer has finished before its
            // file is deleted below.
            string str = cmd.StandardOutput.ReadToEnd();
            cmd.Dispose();
            fileTarget.EXTDeleteFile();
        }

        /// <summary>
        /// 执行下载和安装
        /// </summary>
        /// <param name="isRetry">是否重试--true:重试</param>
        private void ExcuteDownloadInstall(bool isRetry)
        {
            // Order matters: runtime check, default folder, stopping processes and clearing the
            // folder, then download, extraction and view switch.
            LogMessage.Write(string.Format("installing......"));
            if (!CheckVCEnviorment())
            {
                DownloadVCEnvir();
            }
            this.InstallPath = SoftwareConfig.Instance.DefaultInstallPath;

            if (!Directory.Exists(InstallPath))
            {
                Directory.CreateDirectory(InstallPath);
            }
            // CheckRunningExe stops related processes and empties the install folder. If stopping
            // fails, this returns without switching views.
            bool isSuccess = CheckRunningExe();
            if (!isSuccess)
            {
                return;
            }
            string zipPath;
            // Picks a random 4-character suffix, for example "aB3x", and retries until the archive
            // name is not taken.
            do
            {
                string fileName = InstallTool.GetRandomFileName();
                zipPath = Path.Combine(InstallPath, "FocuSee-" + fileName + ".7z");
            } while (System.IO.File.Exists(zipPath));
            downloadSuccess = false;
            string downloadResultLable = "";
            try
            {
                LogMessage.Write(string.Format("download 7z......"));

                //下载 7z
                DownloadManager downloadManager = new DownloadManager();
                // The callback keeps the message of the latest failed attempt. It is used as the
                // tracking label only when the whole download fails.
                downloadSuccess = DownloadOrder(downloadSuccess, zipPath, downloadManager, err =>
                {
                    downloadResultLable = err;
                });
                LogMessage.Write(string.Format("download completed: {0}", downloadSuccess));
            }
            catch (Exception ex)
            {
                LogMessage.Write("download 7z exception: " + ex.Message);
                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                    TraceModule.Enum.EventAction.download_result,
                                                                    "download_result=" + ex.Message);
                InstallFailed(true);
                return;
            }


            // Both the success flag and the archive on disk are required before extraction.
            if (downloadSuccess && System.IO.File.Exists(zipPath))
            {
                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                    TraceModule.Enum.EventAction.download_success,
                                                                    "Success");
                // Writes the embedded 7z.exe next to the installer and the icon into the install
                // folder. Files that already exist are left as they are.
                ReleasseResource("7z.exe", AppDomain.CurrentDomain.BaseDirectory);
                ReleasseResource("setup.ico", InstallPath);
                LogMessage.Write(string.Format("extracting 7z......"));

                //解压
                ZIP_7z zip = new ZIP_7z();
                string DecompressError = "";
                // Error text from the extractor is concatenated so it can be tracked if extraction
                // fails.
                zip.ErrorEvent += err =>
                  {
                      DecompressError += err;
                  };
                if (zip.DeCompress(zipPath, InstallPath, 1))
                {
                    this.IsInstallSuccess = true;
                    //增加卸载配置

                    string srcUninstallPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uninstall.exe");
                    string targetUninstallPath = Path.Combine(InstallPath, "uninstall.exe");
                    try
                    {
                        File.Copy(srcUninstallPath, targetUninstallPath);
                        File.Copy(srcUninstallPath + ".config", targetUninstallPath + ".config");
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        //写track.txt
                        string source = TraceModule.GA4Service.Instance.PSource;
                        // Writes two lines, "t:<source>" and "v:<source>", both holding the same
                        // tracking source value.
                        File.WriteAllText(Path.Combine(InstallPath, "track.txt"), "t:" + source + "\nv:" + source);
                    }
                    catch (Exception)
                    {

                    }
                    try
                    {
                        // The archive is removed after extraction. A failed delete leaves it in
                        // place and does not fail the install.
                        File.Delete(zipPath);
                    }
                    catch (Exception)
                    {
                    }
                    GoToDownloadSuccessView();
                }
                else
                {
                    TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                        TraceModule.Enum.EventAction.download_fail,
                                                                        "extract failed#error=" + DecompressError);
                    InstallFailed(true);
                }
            }
            else
            {
                // Marks later download rounds as backup attempts.
                if (!downloadSuccess)
                {
                    hasFailed = true;
                }
                // Without an exception message, the label depends on whether the archive exists.
                // Example: every DownloadFile returns false without throwing and no file exists,
                // so the label is "Download zipPath Not Exist".
                if (string.IsNullOrEmpty(downloadResultLable))
                {
                    if (!File.Exists(zipPath))
                    {
                        downloadResultLable = "Download zipPath Not Exist";
                    }
                    else
                    {
                        downloadResultLable = "Download Failed";
                    }
                }

                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                    TraceModule.Enum.EventAction.download_result,
                                                                    downloadResultLable);
                InstallFailed(true);
            }
        }
        /// <summary>
        /// 安装软件
        /// </summary>
        public void Install(string newPath)
        {
            // oldPath is where ExcuteDownloadInstall extracted the files. It must be non-null,
            // because Equals is called on it below.
            string oldPath = this.InstallPath;
            this.InstallPath = newPath;
            // The product folder name is appended unless the path already ends with it. Example:
            // choosing D:\Apps installs into D:\Apps plus that folder name.
            if (!this.InstallPath.EndsWith("FocuSee"))
            {
                this.InstallPath = Path.Combine(this.InstallPath, "FocuSee");
            }

            // Case-insensitive comparison, so a change only in letter case does not move any
            // files.
            if (!oldPath.Equals(this.InstallPath, StringComparison.OrdinalIgnoreCase))
            {
                bool isUpdateSuccess = false;
                try
                {
                    //创建路径和文件
                    Directory.CreateDirectory(this.InstallPath);
                    isUpdateSuccess = Directory.GetFiles(this.InstallPath).Any() || Directory.GetDirectories(this.InstallPath).Any();

                    // CopyFolder records every copied file for rollback. The old folder is deleted
                    // only after the full copy succeeds.
                    this.CopyFolder(oldPath, this.InstallPath);
                    isUpdateSuccess = true;
                    this.DeleteFolder(oldPath);
                    //删除快捷方式
                    DeleteLnk();
                }
                catch (Exception ex)
                {
                    // After a failure, InstallPath reverts to the extraction folder. The registry
                    // and shortcuts then point there, and RollBack removes the files already
                    // copied.
                    isUpdateSuccess = false;
                    LogMessage.Write(string.Format("create path <{0}> exception: {1}", this.InstallPath, ex));
                    this.InstallPath = oldPath;
                }

                if (!isUpdateSuccess)
                {
                    this.RollBack();
                }
            }

            //写注册表
            WriteRegistry();
            // Registers the per-user URL protocol under HKCU\SOFTWARE\Classes.
            WriteUserRegistry("SOFTWARE\\Classes");
            //创建快捷方式
            CreateShortcut();
            // The main window closes whether or not the launch succeeds. A launch failure is
            // tracked as open_embedded_fail.
            try
            {
                TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                        TraceModule.Enum.EventAction.install_success,
                                                                        "Success");
                //启动应用
                try
                {
                    string path = Path.Combine(this.InstallPath, "FocuSee.exe");
                    // A missing executable is only logged. Process.Start then throws and the inner
                    // catch tracks the failure.
                    if (!File.Exists(path))
                    {
                        LogMessage.Write(path + ":Is Not Exist!");
                    }
                    LogMessage.Write(string.Format("startup......"));
                    Process.Start(path);

                    TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                            TraceModule.Enum.EventAction.open_embedded,
                                                            "Success");

                    //打开完成页面

                    URLTool.OpenUrl(LanguageTool.GetResourceString("Complete_URL"));
                }
                catch (Exception ex)
                {
                    TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                            TraceModule.Enum.EventAction.open_embedded_fail,
                                                            ex.Message ?? "");
                }

                // Runs on the UI thread. The null-conditional covers a main window that is already
                // gone.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.MainWindow?.Close();
                });
            }
            catch (Exception ex)
            {
                LogMessage.Write("start app exception: " + ex.Message);
            }
        }

        /// <summary>
        /// 拷贝文件夹
        /// </summary>
        /// <param name="source">源文件夹路径</param>
        /// <param name="target">目的文件夹路径</param>
        private void CopyFolder(string source, string target)
        {
            // Recursive copy that overwrites. Example: source\a.dll and source\x\b.dll become
            // target\a.dll and target\x\b.dll, and both are recorded in that order.
            Directory.CreateDirectory(target);
            foreach (var item in Directory.GetFiles(source))
            {
                string destPath = Path.Combine(target, Path.GetFileName(item));
                File.Copy(item, destPath, true);
                RecordFile(destPath);
            }

            foreach (var item in Directory.GetDirectories(source))
            {
                CopyFolder(item, Path.Combine(target, Path.GetFileName(item)));
            }
        }

        private string _backupFolderPath;

        /// <summary>
        /// Destination files from CopyFolder in copy order. RollBack deletes them.
        /// </summary>
        private List<RollBackModel> _rollBackList;

        private bool _isCanRollBack;

        private int _index;

        private void RecordFile(string path)
        {
            try
            {
                this._rollBackList.Add(new RollBackModel()
                {
                    SourcePath = path
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 回滚
        /// </summary>
        private void RollBack()
        {
            // Deletes recorded files in order and stops at the first one that no longer exists, so
            // any files after it stay. A failed delete is logged and the loop continues.
            Trace.TraceInformation(string.Format("roll back total files: {0}", this._rollBackList.Count));
            foreach (var file in this._rollBackList)
            {
                if (!File.Exists(file.SourcePath))
                {
                    Trace.TraceInformation(string.Format("roll back break, the file <{0}> is not exists", file.SourcePath));
                    break;
                }
                try
                {
                    File.Delete(file.SourcePath);
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation(string.Format("roll back exception: {0}", ex.Message));
                }
            }
        }
        private bool DownloadOrder(bool download, string zipPath, DownloadManager downloadManager, Action<string> errorMsg)
        {
            // Tries the URLs for the current language in order until DownloadFile returns true.
            // Example: with three URLs, if the first throws and the second succeeds, there are two
            // attempts.
            try
            {
                string[] downloadUrl = downloadManager.getTurnUrlList(LanguageTool.Language);
                //准备适合当前语言的名称列表
                int index = 0;
                // With an empty list, indexing throws inside the inner try. That counts as one
                // failed attempt, with its message sent to errorMsg, and the loop ends. A failure
                // getting the list makes the method return the incoming value.
                do
                {
                    //下载文件
                    try
                    {
                        _curentUrl = downloadUrl[index];
                        // The event name depends on whether an earlier round has already failed.
                        if (!hasFailed)
                        {
                            TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                                TraceModule.Enum.EventAction.download_http,
                                                                                downloadUrl[index]);
                        }
                        else
                        {
                            TraceModule.TracingUserAction.Instance.SubmitAction(TraceModule.Enum.EventCategory.Installer,
                                                                                TraceModule.Enum.EventAction.download_http_backup,
                                                                                downloadUrl[index]);
                        }
                        download = downloadManager.DownloadFile(downloadUrl[index], zipPath, DownloadProgress);
                    }
                    catch (Exception ex)
                    {
                        download = false;
                        if (errorMsg != null)
                        {
                            errorMsg(ex.Message);
                        }
                    }
                    index++;
                } while (index < downloadUrl.Length && !download);
            }
            catch (Exception)
            {
            }

            LogMessage.Write(string.Format("download completed: {0}", download));
            return download;
        }

        //释放资源
        private bool ReleasseResource(string name, string targetFolder)
        {
            // Embedded resources are looked up by a fixed prefix plus the file name. A missing
            // resource returns false and writes nothing.
            Stream resFilestream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Install.Resource.compoment." + name);
            if (resFilestream == null)
            {
                return false;
            }
            string destPath = Path.Combine(targetFolder, name);
            // An existing destination file is kept as it is and counts as success.
            if (File.Exists(destPath))
            {
                resFilestream.Dispose();
                return true;
            }
            // CreateNew throws if the file appears between the existence check and this call.
            using (var output = new FileStream(destPath, FileMode.CreateNew, FileAccess.ReadWrite))
            {
                // Copies in 20 MB chunks until Read returns 0.
                var buffer = new byte[1024 * 1024 * 20];
                int length = 0;
                while ((length = resFilestream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    output.Write(buffer, 0, length);
                }
            }
            resFilestream.Dispose();
            return true;
        }

        private void GoToDownloadSuccessView()
        {
            // Builds the success view and its view model on the UI thread and swaps it into the
            // main window.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                MainView view = new MainView();
                view.DataContext = new MainViewModel(view);
                CacheTool.GetMainWindowViewModel().SwitchView(view);
            });
        }
        private void InstallFailed(bool isDownloadProgress)
        {
            // Every call in this class passes true. The flag is handed to the failed view's model.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                InstallingFailedView view = new InstallingFailedView();
                view.DataContext = new InstallingFailedViewModel(isDownloadProgress);
                CacheTool.GetMainWindowViewModel().SwitchView(view);
            });
        }
        /// <summary>
        /// Forwards only the percentage. The byte count, speed and speed text are dropped.
        /// </summary>
        private void DownloadProgress(double percent, long received, double speed, string speedText)
        {
            EventProgress.Invoke(percent);
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="path"></param>
        private void DeleteFolder(string path)
        {
            // Does nothing for null, empty or missing paths.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                return;
            }
            // Deletes each file on its own first, logging failures in DeleteFile, then removes the
            // tree. A failed tree delete is ignored.
            foreach (string file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
            {
                this.DeleteFile(file);
            }

            try
            {
                Directory.Delete(path, true);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 删除快捷方式
        /// </summary>
        private void DeleteLnk()
        {
            // Removes the start-menu folder and the desktop shortcuts for the user and all users.
            // Only DeleteDirectory can throw here, and if it does, both desktop deletions are
            // skipped.
            try
            {
                DeleteDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "calriVio", "FocuSee"));
                DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "FocuSee.lnk"));
                DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), "FocuSee.lnk"));
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete lnk: " + ex.Message);
            }
        }

        private void DeleteDirectory(string path)
        {
            // A missing folder is not an error. Other failures propagate to the caller.
            if (!Directory.Exists(path))
            {
                return;
            }
            Directory.Delete(path, true);
        }
        private bool DeleteFile(string file)
        {
            // Returns true when the file is absent or deleted, and false only when an exception
            // occurred.
            bool isSuccess = false;
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                isSuccess = true;
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete <" + file + ">: " + ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// 创建快捷方式
        /// </summary>
        private void CreateShortcut()
        {
            // Any failure in this method is swallowed, and the shortcuts not yet made are skipped.
            try
            {
                LogMessage.Write(string.Format("create shortcut......"));
                // 优先CommonDesktopDirectory
                try
                {
                    // Tries the all-users desktop first. If that throws, for example without write
                    // access, it falls back to the current user's desktop.
                    CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), Path.Combine(this.InstallPath, "FocuSee.exe"), "FocuSee");
                }
                catch (Exception)
                {
                    CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.Combine(this.InstallPath, "FocuSee.exe"), "FocuSee");
                }
                // The start-menu folder gets one shortcut for the application and one for the
                // uninstaller.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "calriVio", "FocuSee");
                CreateShortcut(folder, Path.Combine(this.InstallPath, "FocuSee.exe"), "FocuSee", "FocuSee");
                CreateShortcut(folder, Path.Combine(this.InstallPath, "uninstall.exe"), "FocuSee Uninstall");
            }
            catch (Exception) { }

        }

        private void CreateShortcut(string folder, string target, string name, string description = "")
        {
            Directory.CreateDirectory(folder);
            WshShell shell = new WshShell();
            // Saving to an existing .lnk path replaces that shortcut.
            string savePath = Path.Combine(folder, name + ".lnk");
            IWshShortcut s = (IWshShortcut)shell.CreateShortcut(savePath);
            s.TargetPath = target;//记住要用uninstall.exe的绝对路径，如果用相对路径的话快捷方式的“起始位置”会丢失  
            s.Description = description;
            // The working directory is the target's own folder, so the program starts beside its
            // files.
            s.WorkingDirectory = Path.GetDirectoryName(target);
            // WindowStyle 1 is the normal window state in WSH.
            s.WindowStyle = 1;
            // Uses the target executable's own icon.
            s.IconLocation = target;
            s.Save();
        }

        /// <summary>
        /// 写入注册表
        /// </summary>
        private void WriteRegistry()
        {
            // Old compatibility values are cleared first. Then the app key and the uninstall entry
            // are written. Any exception silently stops the remaining writes.
            try
            {
                DeleteAdminRightRegistry();
                //app注册表项写入

                LogMessage.Write(string.Format("write registry......"));
                var reg = WRegistry.Open(Microsoft.Win32.RegistryHive.LocalMachine);
                var appKey = reg.OpenOrCreateKey("SOFTWARE\\calriVio\\FocuSee");
                appKey.SetValue("Install_Dir", InstallPath, Microsoft.Win32.RegistryValueKind.String);
                var uninstallKey = reg.OpenOrCreateKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\FocuSee");
                uninstallKey.SetValue("DisplayName", "FocuSee");
                uninstallKey.SetValue("Publisher", "calriVio Inc.");
                uninstallKey.SetValue("DisplayVersion", SoftwareConfig.GAVersion);
                // These DWORD flags hide the modify and repair options for this entry in the
                // system's program list.
                uninstallKey.SetValue("NoModify", 1, RegistryValueKind.DWord);
                uninstallKey.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                uninstallKey.SetValue("DisplayIcon", this.InstallPath + "\\Setup.ico");
                uninstallKey.SetValue("UninstallString", this.InstallPath + "\\uninstall.exe");
                uninstallKey.SetValue("InstallLocation", this.InstallPath);
                uninstallKey.SetValue("HelpLink", "https://focusee.calrivio.com/guide/basic-information.htm  ");
                uninstallKey.SetValue("URLInfoAbout", "https://focusee.calrivio.com/");
                uninstallKey.SetValue("URLUpdateInfo", "https://focusee.calrivio.com/");
                // Sets a compatibility-layer value keyed by the uninstaller path so that it runs
                // elevated.
                var layersKey = WRegistry.Open(Microsoft.Win32.RegistryHive.LocalMachine).OpenOrCreateKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers");
                layersKey.SetValue(Path.Combine(this.InstallPath, "uninstall.exe"), "~ RUNASADMIN");
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 删除旧版本管理员权限运行的注册表
        /// </summary>
        private void DeleteAdminRightRegistry()
        {
            // Removes the layer values for the main executable, the editor and the uninstaller
            // under the current InstallPath. The null-conditional skips this when the key is
            // missing. WriteRegistry adds the uninstaller value back afterwards.
            try
            {
                var reg = WRegistry.Open(Microsoft.Win32.RegistryHive.LocalMachine);
                var tmp = reg.OpenKey("SOFTWARE\\calriVio");
                var layerKey = reg.OpenKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers");
                layerKey?.DeleteValue(Path.Combine(this.InstallPath, "FocuSee.exe"));
                layerKey?.DeleteValue(Path.Combine(this.InstallPath, "FocuSeeEditor.exe"));
                layerKey?.DeleteValue(Path.Combine(this.InstallPath, "uninstall.exe"));
            }
            catch (Exception ex)
            {
                LogMessage.Write("delete registry: " + ex.Message);
            }
        }

        private void WriteUserRegistry(string name)
        {
            // Registers a custom URL scheme under HKCU\<name>. Opening such a URL starts the
            // installed executable with the whole URL as its first argument.
            try
            {
                var reg = WRegistry.Open(Microsoft.Win32.RegistryHive.CurrentUser);
                var classesKey = reg.OpenOrCreateKey(name);
                var protocolKey = classesKey.OpenOrCreateKey("com.calrivio." + "FocuSee".ToLower() + ".oauthredirecturl");
                protocolKey.SetValue("", "URL:com.calrivio." + "FocuSee".ToLower() + ".oauthredirecturl");
                // An empty "URL Protocol" value is what marks the key as a URL protocol handler.
                protocolKey.SetValue("URL Protocol", "");
                var commandKey = protocolKey.OpenOrCreateKey("shell\\open\\command");
                var command = "\"" + Path.Combine(this.InstallPath, "FocuSee.exe") + "\" \"%1\"";
                commandKey.SetValue("", command);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// 结束进程
        /// </summary>
        /// <returns></returns>
        private bool CheckRunningExe()
        {
            // If the related processes cannot be stopped, the method returns false and nothing is
            // deleted.
            if (!ProcessManager.StopAllRelateExe("FocuSee"))
            {
                return false;
            }

            var files = Directory.GetFiles(InstallPath, "*.*", SearchOption.AllDirectories);
            // The 800 ms wait happens only when there are files to delete.
            if (files.Length != 0)
                Thread.Sleep(800);
            // Deletes each file under the install folder at any depth. A failure is logged and the
            // loop continues.
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                { LogMessage.Write("delete <" + file + ">: " + ex.Message); }
            }


            // Remaining top-level subfolders are removed recursively. Failures are ignored and the
            // method still returns true.
            foreach (var directory in Directory.GetDirectories(InstallPath, "*", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception) { }
            }
            return true;
        }

        private void StopProcess(String name)
        {
            // Kills every process with this name. A failed kill is logged and the others are still
            // tried.
            foreach (Process thisproc in Process.GetProcessesByName(name))
            {
                try
                {
                    thisproc.Kill();
                }
                catch (Exception ex)
                {
                    LogMessage.Write("end <" + name + ">: " + ex.Message);
                }
            }
        }

        public static string GetRandomFileName()
        {
            // Builds 4 characters from 62 letters and digits, giving 62^4 = 14,776,336 possible
            // names.
            System.Random random = new System.Random(); string allChar = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] chars = new char[4];
            for (int i = 0; i < 4; i++)
            {
                chars[i] = allChar[random.Next(allChar.Length)];
            }
            return new string(chars);
        }

    }
}
