/*
 * Chooses a default install folder once and records the startup settings the installer runs with.
 * The first read of Instance runs the constructor, which keeps the first candidate folder that
 * TryValidatePath can create, write a temporary file into and find enough free space on.
 * TryOtherDisksProgramFiles and GetFallbackPath are used only after the standard candidates fail.
 * HandleStartupArg does not depend on that probing: it stores prefixed command-line values in
 * static properties, fills in defaults, reduces the thread's UI culture to a short language code
 * and passes these to tracing and resource loading. Both paths write their progress through
 * LogMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using TraceModule;

namespace Install.Utilites
{
    partial class SoftwareConfig
    {
        /// <summary>
        /// Passed as the last argument of SetParameters in HandleStartupArg, after the language
        /// code.
        /// </summary>
        internal const string _appSource = "fs-win-install"; //install app source

        /// <summary>
        /// Passed to TracingService together with the measurement id below.
        /// </summary>
        internal const string _appKey = "YOUR_APP_KEY"; //You application key in your data streams
        internal const string _measurementId = "YOUR_MEASUREMENT_ID";  //You application measurement Id

        //用于优先停止的进程
        public string[] AllExeNames = { "FocuSee", "FocuSeeEditor" };
        
        /// <summary>
        /// Version, GAVersion, GASource and Language are static and are set only by
        /// HandleStartupArg, so they stay null until it runs.
        /// </summary>
        public static string Version { get; private set; }
        public static string GAVersion { get; private set; }
        public static string GASource { get; private set; }
        /// <summary>
        /// Default en-US; not used to choose the UI language below.
        /// </summary>
        public static string Language { get; private set; }  //  zh-CN / en-US

        /// <summary>
        /// Assigned only inside Instance, under _lockInit.
        /// </summary>
        private static SoftwareConfig _instance;
        private static object _lockInit = new object();

        /// <summary>
        /// Double-checked lock, so the path probing in the constructor runs once even under
        /// concurrent first access.
        /// </summary>
        public static SoftwareConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lockInit)
                    {
                        if (_instance == null)
                        {
                            // The constructor probes disks and may create folders, so the first
                            // access to Instance can be slow and has side effects.
                            _instance = new SoftwareConfig();
                        }
                    }
                }

                return _instance;
            }
        }

        // 文件保存的路径
        public string DefaultInstallPath { get; private set; }

        private SoftwareConfig()
        {
            // Runs once, because the constructor is private and only Instance calls it;
            // DefaultInstallPath is never null, since every branch returns a path.
            DefaultInstallPath = InitializeInstallPath();
        }

        /// <summary>
        /// Order: the system Program Files folder, then LocalAppData, then Program Files on other
        /// fixed drives, then temp, then the current directory. Each probe may create folders as a
        /// side effect.
        /// </summary>
        private string InitializeInstallPath()
        {
            // 按优先级尝试路径
            foreach (string candidate in GetCandidateInstallPaths())
            {
                // TryValidatePath catches its own exceptions, so this catch mostly guards the
                // logging that follows a success.
                try
                {
                    string resultPath;
                    if (TryValidatePath(candidate, out resultPath))
                    {
                        LogMessage.Write($"使用安装路径: {resultPath}");
                        return resultPath;
                    }
                }
                catch (Exception ex)
                {
                    LogMessage.Write($"路径验证失败: {candidate}, 错误: {ex.Message}");
                }
            }

            // Reached only when both standard candidates failed validation.
            string path = TryOtherDisksProgramFiles();
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            // 所有路径都失败了，使用备用路径
            return GetFallbackPath();
        }

        private string TryOtherDisksProgramFiles()
        {
            try
            {
                // 获取系统盘符（通常是 C:）
                string systemDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                var drives = DriveInfo.GetDrives();

                foreach (var drive in drives)
                {
                    // 仅处理就绪的固定磁盘
                    if (drive.IsReady && drive.DriveType == DriveType.Fixed)
                    {
                        // Name is the drive root, such as D:\, the same form that Path.GetPathRoot
                        // returns, so the system-drive comparison can match.
                        string driveLetter = drive.Name;
                        
                        // 跳过系统盘（避免重复尝试）
                        if (string.Equals(driveLetter, systemDrive, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // 构建Program Files路径
                        string programFilesPath = Path.Combine(driveLetter, "Program Files");
                        string programFilesX86Path = Path.Combine(driveLetter, "Program Files (x86)");
                        
                        // 优先级：64位系统优先尝试x86，32位系统优先尝试普通Program Files
                        string primaryProgramFiles = Environment.Is64BitOperatingSystem ? programFilesX86Path : programFilesPath;
                        
                        // 主程序目录不存在时回退到备用程序目录
                        if (!Directory.Exists(primaryProgramFiles))
                        {
                            // Swaps to the other folder name; for example, on 64-bit Windows with
                            // D:\Program Files (x86) missing but D:\Program Files present, the
                            // latter is used.
                            primaryProgramFiles = Environment.Is64BitOperatingSystem ? programFilesPath : programFilesX86Path;
                        }
                        
                        if (Directory.Exists(primaryProgramFiles))
                        {
                            string targetPath = Path.Combine(primaryProgramFiles, Company, SoftwareName);
                            string resultPath;
                            
                            // A failed validation moves on to the next drive; the creation attempt
                            // below runs only when neither Program Files folder exists.
                            if (!TryValidatePath(targetPath, out resultPath))
                                continue;

                            LogMessage.Write($"在其他磁盘找到可用路径: {resultPath} (驱动器: {driveLetter})");
                            return resultPath;
                        }
                        
                        // 两个程序目录都不存在时，尝试创建首选路径
                        string createPath = Path.Combine(Environment.Is64BitOperatingSystem ? programFilesX86Path : programFilesPath, Company, SoftwareName);
                        string createdPath;
                        
                        // TryValidatePath creates the whole folder chain, so this can create a new
                        // Program Files folder on that drive.
                        if (TryValidatePath(createPath, out createdPath))
                        {
                            LogMessage.Write($"在其他磁盘创建ProgramFiles路径: {createdPath} (驱动器: {driveLetter})");
                            return createdPath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage.Write($"检查其他磁盘ProgramFiles时出错: {ex.Message}");
            }

            // Null makes InitializeInstallPath fall back to GetFallbackPath.
            return null;
        }
        
        private List<string> GetCandidateInstallPaths()
        {
            var paths = new List<string>();
            
            // 策略1: 基于系统位数的程序目录
            string baseDirectory;
            // On a 64-bit OS the x86 Program Files folder is used, the same choice made for other
            // drives.
            if (Environment.Is64BitOperatingSystem)
            {
                baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);            }
            else
            {
                baseDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);                
            }
            paths.Add(Path.Combine(baseDirectory, Company, SoftwareName));
            
            // 策略2: 用户本地应用程序路径
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            paths.Add(Path.Combine(localAppData, Company, SoftwareName));
            
            // Returns two candidates, in priority order.
            return paths;
        }

        /// <summary>
        /// Creates the folder, proves it can be written with a temp file that is deleted on close,
        /// then requires more than 100 MB free. validPath always equals path, even on failure.
        /// </summary>
        private bool TryValidatePath(string path, out string validPath)
        {
            // Assigned before the try, so the out parameter has a value on every return path, as
            // the language requires.
            validPath = path;
    
            try
            {
                // 1. 确保路径目录存在
                if (!Directory.Exists(path))
                {
                    // CreateDirectory builds every missing parent, so a path under a new Company
                    // folder is created in one call.
                    Directory.CreateDirectory(path);
                }
                // 2. 权限测试
                string testDir = path;
                string testFileName = "write_test_";
                Guid uuid = Guid.NewGuid();

                // 使用非空格且非非法字符的文件名
                string testPath = Path.Combine(testDir, testFileName + uuid.ToString("N") + ".tmp");
        
                // With DeleteOnClose the test file exists only inside this using block and is
                // removed when the stream closes, even if the write throws.
                using (FileStream fs = File.Create(testPath, 1, FileOptions.DeleteOnClose))
                {
                    byte[] test = { 0x54, 0x45, 0x53, 0x54 }; // "TEST"
                    fs.Write(test, 0, test.Length);
                    // Flush pushes the buffered bytes out to the file, so a write failure surfaces
                    // inside the try rather than at close.
                    fs.Flush();
                }
                
                // 3. 磁盘空间检查（至少需要100MB空间）
                if (!CheckDiskSpace(path, 104857600L))
                {
                    // The limit passed is 104857600 bytes, that is 100 × 1024 × 1024, the same as
                    // CheckDiskSpace's default.
                    LogMessage.Write("Disk No Space: "  + path);

                    return false;
                }
                
                LogMessage.Write("Default Path Validation is Ok: "  + path);

                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // 权限不足但不算致命错误，尝试其他路径
                LogMessage.Write("Default Path Access Denied: "  + path);
                // Each failure returns false, so the caller moves to its next candidate instead of
                // stopping.
                return false;
            }
            catch (IOException ioEx)
            {
                // 磁盘空间不足或其他IO错误
                LogMessage.Write("Default Path IO Error: "  + path + ", Error: " + ioEx.Message);
                return false;
            }
            catch (Exception ex)
            {
                // 其他错误
                LogMessage.Write("Default Path Validation Failed: "  + path + ", Error: " + ex.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Treats an unmatched root or a failed check as enough space, so it rejects a path only
        /// when a ready drive reports too little. A UNC path never matches a drive name and so
        /// always passes.
        /// </summary>
        private bool CheckDiskSpace(string path, long requiredBytes = 100 * 1024 * 1024) // 100MB
        {
            try
            {
                // For a drive path such as C:\Apps\X this gives C:\, which matches the form of
                // DriveInfo.Name.
                string rootDrive = Path.GetPathRoot(path);
                var drives = DriveInfo.GetDrives();
                
                foreach (var drive in drives)
                {
                    if (drive.IsReady && string.Equals(drive.Name, rootDrive, StringComparison.OrdinalIgnoreCase))
                    {
                        // The test is strictly greater: exactly 100 MB free is rejected, while 150
                        // MB free against 100 MB passes.
                        bool hasSpace = drive.AvailableFreeSpace > requiredBytes;
                        // Integer division reports whole megabytes; for example, 157286400 bytes
                        // prints as 150MB.
                        LogMessage.Write($"驱动器 {drive.Name} 可用空间: {drive.AvailableFreeSpace/1024/1024}MB, 需要: {requiredBytes/1024/1024}MB, 是否足够: {hasSpace}");
                        return hasSpace;
                    }
                }
                
                // 如果没找到对应驱动器，假设空间足够
                return true;
            }
            catch (Exception ex)
            {
                LogMessage.Write($"磁盘空间检查失败: {ex.Message}");
                return true; // 检查失败时假设空间足够
            }
        }
        
        /// <summary>
        /// Skips the write and space checks; when even the temp folder cannot be created, the
        /// current-directory path is returned without being created.
        /// </summary>
        private string GetFallbackPath()
        {
            // 作为最后的备选方案，使用临时目录
            string fallbackPath = Path.Combine(Path.GetTempPath(), Company, SoftwareName);
            try
            {
                if (!Directory.Exists(fallbackPath))
                {
                    Directory.CreateDirectory(fallbackPath);
                }
                LogMessage.Write($"使用备用临时路径: {fallbackPath}");
                return fallbackPath;
            }
            catch
            {
                // 如果连临时目录都不行，返回当前目录
                string currentDir = Path.Combine(Directory.GetCurrentDirectory(), SoftwareName);
                // Only SoftwareName is appended here, without Company, unlike every other
                // candidate.
                LogMessage.Write($"使用当前目录作为安装路径: {currentDir}");
                return currentDir;
            }
        }
        
        private string GetUserPermissionInfo()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                // IsInRole reflects the current token, so under UAC an administrator running
                // without elevation reports false.
                bool isAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                return $"用户: {identity.Name}, 管理员权限: {isAdmin}";
            }
            catch
            {
                return "无法获取用户权限信息";
            }
        }

        /// <summary>
        /// Reads "ver:", "gv:", "gs:" and "lan:" arguments, where a later duplicate wins, then
        /// fills defaults. The matching is case-sensitive.
        /// </summary>
        public static void HandleStartupArg(StartupEventArgs args)
        {
            //获取传入的参数ver和gv和gs和lan
            foreach (string s in args.Args)
            {
                // Substring removes the prefix; an argument of just ver: yields an empty string,
                // which the defaults below then replace.
                if (s.StartsWith("ver:"))
                {
                    Version = s.Substring(4, s.Length - 4);
                }
                else if (s.StartsWith("gv:"))
                {
                    // Because of the else-if chain, one argument sets at most one value; for
                    // example, gv:3.1 sets GAVersion to 3.1.
                    GAVersion = s.Substring(3, s.Length - 3);
                }
                else if (s.StartsWith("gs:"))
                {
                    GASource = s.Substring(3, s.Length - 3);
                }
                else if (s.StartsWith("lan:"))
                {
                    Language = s.Substring(4, s.Length - 4);
                }
            }

            // Defaults apply only to values that are still empty, so a second call keeps the first
            // call's values unless new arguments replace them.
            if (string.IsNullOrEmpty(Version))
            {
                Version = "2.0.0";
            }
            if (string.IsNullOrEmpty(GAVersion))
            {
                GAVersion = "2.0.0.3";
            }
            if (string.IsNullOrEmpty(GASource))
            {
                GASource = "Official";
            }

            if (string.IsNullOrEmpty(Language))
            {
                Language = "en-US";
            }


            // The UI language comes from the thread culture, not from the lan: argument. Order
            // matters: zh-TW must be tested before the general zh- check.
            string language = Thread.CurrentThread.CurrentUICulture.ToString();
            // Any culture not matched below keeps en.
            string language_short = "en";
            // Contains matches anywhere in the culture name; for example, zh-TW gives tw and zh-CN
            // gives zh.
            if (language.Contains("ar-"))
            {
                language_short = "ar";
            }
            else if (language.Contains("de-"))
            {
                language_short = "de";
            }
            else if (language.Contains("ex-"))
            {
                language_short = "es";
            }
            else if (language.Contains("fr-"))
            {
                language_short = "fr";
            }
            else if (language.Contains("ja-"))
            {
                language_short = "ja";
            }
            else if (language.Contains("it-"))
            {
                language_short = "it";
            }
            else if (language.Contains("zh-TW"))
            {
                language_short = "tw";
            }
            else if (language.Contains("pt-"))
            {
                language_short = "pt";
            }
            else if (language.Contains("zh-"))
            {
                language_short = "zh";
            }
            else if (language.Contains("es-"))
            {
                language_short = "es";
            }
            else if (language.Contains("ko-"))
            {
                // Korean maps to kr and Traditional Chinese to tw rather than to their ISO codes,
                // and these codes go to both tracing and LoadResource.
                language_short = "kr";
            }

            // Must run after the defaults above so that no tracing parameter is null.
            TraceModule.TracingService.Instance.SetParameters(_appKey, _measurementId, Version, GAVersion, GASource,
                language_short, _appSource);
            // Runs after tracing is configured and loads resources for the same short code.
            LanguageTool.Instance.LoadResource(language_short);
        }
        
    }
}
