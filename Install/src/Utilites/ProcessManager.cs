/*
 * Stops Windows processes picked by exact image name and, where asked, every other process whose
 * executable sits in the same folders. Process lists and paths come from WMI queries on
 * Win32_Process, with System.Diagnostics.Process as a fallback. GetProcessesInfo resolves the
 * targets, and FindRunningExecutablesInDirectory matches every process that has a path against one
 * folder. StopProcessById escalates each stop from closing the main window to Kill to taskkill.
 * StopAllRelatedProcessesSmart stops same-folder processes before the targets, while
 * StopAllRelateExe stops the targets first and then sweeps their folders. No state is kept between
 * calls: each public method takes its own snapshot, and most failures are written to the console
 * and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;

namespace Install.Utilites
{
    /// <summary>
    /// Every member is static and no fields hold state, so methods can be called in any order and
    /// each reads its own process snapshot; the nested types carry results back to callers.
    /// </summary>
    public class ProcessManager
    {
        /// <summary>
        /// Only declared here; the methods below find executables by process path, not by these
        /// extensions.
        /// </summary>
        private const string ExecutableExtensions = ".exe,.bat,.cmd,.com,.scr";
        /// <summary>
        /// Milliseconds each wait step may take, so one stop can take up to three such waits before
        /// giving up.
        /// </summary>
        private const int WaitForExitTimeout = 5000; // 5秒等待进程退出

        /// <summary>
        /// Snapshot of one running process; ExePath, Directory and FileName stay null when no path
        /// could be read.
        /// </summary>
        public class ProcessInfo
        {
            public int ProcessId { get; set; }
            public string ProcessName { get; set; }
            /// <summary>
            /// Full path as reported by WMI; Directory and FileName are split from it with Path, so
            /// folder matching elsewhere compares against the exact directory string.
            /// </summary>
            public string ExePath { get; set; }
            public string Directory { get; set; }
            public string FileName { get; set; }
        }

        /// <summary>
        /// Counts from one smart stop; Error is set only when the whole run threw, and counts
        /// gathered before that remain.
        /// </summary>
        public class ProcessStopResult
        {
            public int TargetProcessesStopped { get; set; }
            public int OtherProcessesStopped { get; set; }
            /// <summary>
            /// Computed on each read from the two counters, so it still reflects the stops made
            /// before an exception set Error.
            /// </summary>
            public int TotalStopped => TargetProcessesStopped + OtherProcessesStopped;
            /// <summary>
            /// TotalDirectories and TotalProcessesFound are assigned only after every stop has been
            /// attempted, so both stay zero after an early return or an exception.
            /// </summary>
            public int TotalDirectories { get; set; }
            public int TotalProcessesFound { get; set; }
            public string Error { get; set; }
        }

        // 智能停止：先停止相关进程，再停止目标进程
        public static ProcessStopResult StopAllRelatedProcessesSmart(string processName, bool recursive = false, bool forceKill = false)
        {
            var result = new ProcessStopResult();

            try
            {
                Console.WriteLine($"正在分析进程: {processName}");

                // 1. 首先获取目标进程信息
                var targetProcesses = GetProcessesInfo(processName);
                // With no target found, every count stays zero and Error stays null, so the caller
                // sees the same result as a run that matched nothing.
                if (targetProcesses.Count == 0)
                {
                    Console.WriteLine($"未找到进程: {processName}");
                    return result;
                }

                // 2. 收集所有相关目录
                var allDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Keyed by PID and filled here, but the steps below read only allDirectories.
                var targetDirectories = new Dictionary<int, string>();

                // A target with no readable path adds no folder, but it is still stopped in the
                // final step.
                foreach (var process in targetProcesses)
                {
                    if (!string.IsNullOrEmpty(process.Directory))
                    {
                        allDirectories.Add(process.Directory);
                        targetDirectories[process.ProcessId] = process.Directory;

                        // 递归扫描子目录
                        if (recursive)
                        {
                            // The same set is passed in, so a subfolder reached from several
                            // targets is kept once, compared without regard to case.
                            CollectSubDirectories(process.Directory, allDirectories);
                        }
                    }
                }

                Console.WriteLine($"找到 {allDirectories.Count} 个相关目录");

                // 3. 获取每个目录中运行的可执行文件进程
                var processesByDirectory = new Dictionary<string, List<ProcessInfo>>();

                // Each folder triggers a fresh scan of all processes, so the cost grows with the
                // number of folders, which recursion can make large.
                foreach (var directory in allDirectories)
                {
                    // Matches only processes whose own folder equals this one exactly; a program
                    // in a subfolder is found only when that subfolder is itself in the set.
                    var processesInDir = FindRunningExecutablesInDirectory(directory);
                    // Folders with no running executable are left out, so they add nothing to
                    // TotalProcessesFound.
                    if (processesInDir.Any())
                    {
                        processesByDirectory[directory] = processesInDir;
                    }
                }

                // 4. 分析进程关系
                foreach (var dirPair in processesByDirectory)
                {
                    var processesInDir = dirPair.Value;

                    // 首先处理不在目标进程列表中的进程
                    foreach (var exeInfo in processesInDir)
                    {
                        // Target PIDs are skipped here so that they are stopped only once, in the
                        // final step.
                        bool isTargetProcess = targetProcesses.Any(p => p.ProcessId == exeInfo.ProcessId);
                        if (!isTargetProcess)
                        {
                            // A failed stop is not counted and does not end the loop, because
                            // StopProcessById returns false rather than throwing.
                            if (StopProcessById(exeInfo.ProcessId, forceKill))
                            {
                                result.OtherProcessesStopped++;
                                Console.WriteLine($"✓ 已停止同目录进程: {exeInfo.FileName} (PID: {exeInfo.ProcessId})");
                            }
                        }
                    }
                }

                // 5. 最后停止目标进程
                foreach (var targetProc in targetProcesses)
                {
                    // Targets are stopped only after every same-folder process has been handled,
                    // in the order GetProcessesInfo returned them.
                    if (StopProcessById(targetProc.ProcessId, forceKill))
                    {
                        result.TargetProcessesStopped++;
                        Console.WriteLine($"✓ 已停止目标进程: {targetProc.ProcessName} (PID: {targetProc.ProcessId})");
                    }
                }

                // Counts folders whether or not any process ran in them; for example, one target
                // folder with two subfolders under recursive gives 3.
                result.TotalDirectories = allDirectories.Count;
                // Targets also stand in their own folders' lists, so only the others are added
                // from there.
                result.TotalProcessesFound = targetProcesses.Count + processesByDirectory.Values.Sum(list =>
                    list.Count(p => !targetProcesses.Any(t => t.ProcessId == p.ProcessId)));
            }
            catch (Exception ex)
            {
                // The counts made before the failure stay in result, and the method returns it
                // rather than rethrowing.
                Console.WriteLine($"处理过程中发生错误: {ex.Message}");
                result.Error = ex.Message;
            }

            return result;
        }

        // 递归收集所有子文件夹
        internal static void CollectSubDirectories(string rootDirectory, HashSet<string> allDirectories)
        {
            try
            {
                // A missing root adds nothing and logs nothing.
                if (!Directory.Exists(rootDirectory))
                    return;

                // AllDirectories walks the whole tree in one call, so one unreadable subfolder
                // throws and none of this root's subfolders are added; the root itself was already
                // added by the caller.
                var subDirectories = Directory.GetDirectories(rootDirectory, "*", SearchOption.AllDirectories);
                foreach (var subDir in subDirectories)
                {
                    allDirectories.Add(subDir);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"无法访问子目录 {rootDirectory}: {ex.Message}");
            }
        }

        /// <summary>
        /// Stops every process matching the name and returns their folders and PIDs, leaving other
        /// programs in those folders untouched. Directories may hold duplicates when several
        /// instances share a folder.
        /// </summary>
        public static ProcessStopInfo StopProcessesAndGetDirectories(string processName, bool forceKill = false)
        {
            var result = new ProcessStopInfo();

            try
            {
                // 获取所有匹配进程的信息
                var processes = GetProcessesInfo(processName);

                if (processes.Count == 0)
                {
                    Console.WriteLine($"未找到进程: {processName}");
                    return result;
                }

                // 记录所有进程的目录和PID
                foreach (var process in processes)
                {
                    if (!string.IsNullOrEmpty(process.Directory))
                    {
                        result.Directories.Add(process.Directory);
                    }
                    // The PID is recorded even without a folder, so a target whose path could not
                    // be read is still stopped.
                    result.ProcessIds.Add(process.ProcessId);
                }

                // 尝试停止每个进程
                foreach (var pid in result.ProcessIds)
                {
                    // StoppedCount counts only confirmed stops, while ProcessIds keeps every PID
                    // that was found, stopped or not.
                    if (StopProcessById(pid, forceKill))
                    {
                        result.StoppedCount++;
                        Console.WriteLine($"✓ 已停止进程: {processName} (PID: {pid})");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("停止进程时发生错误: " + ex.Message);
                result.Error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// The lists start empty rather than null, so callers such as StopAllRelateExe can call Any
        /// on them after an early return or an error.
        /// </summary>
        public class ProcessStopInfo
        {
            public List<string> Directories { get; set; } = new List<string>();
            public List<int> ProcessIds { get; set; } = new List<int>();
            public int StoppedCount { get; set; }
            public string Error { get; set; }
        }

        // 停止目录中的可执行文件进程
        public static int StopExecutablesInDirectories(IEnumerable<string> directories, bool forceKill = false)
        {
            int totalStopped = 0;

            // A repeated folder is scanned again; each scan is a new snapshot, so processes
            // stopped in an earlier pass are not listed if they have exited.
            foreach (var directory in directories)
            {
                // A missing folder is logged and skipped without adding to the count.
                if (!Directory.Exists(directory))
                {
                    Console.WriteLine($"目录不存在: {directory}");
                    continue;
                }

                // An error in one folder is logged, and the remaining folders are still processed.
                try
                {
                    // 在目录中查找正在运行的可执行文件进程
                    var runningProcesses = FindRunningExecutablesInDirectory(directory);

                    Console.WriteLine($"在目录 '{directory}' 中找到 {runningProcesses.Count} 个正在运行的可执行文件");

                    foreach (var exeProcess in runningProcesses)
                    {
                        // Every process found in the folder is stopped, whatever its name, and
                        // each success adds one to the returned total.
                        if (StopProcessById(exeProcess.ProcessId, forceKill))
                        {
                            totalStopped++;
                            Console.WriteLine($"✓ 已停止: {exeProcess.FileName} (PID: {exeProcess.ProcessId})");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"处理目录 {directory} 时发生错误: {ex.Message}");
                }
            }

            return totalStopped;
        }

        // 获取进程信息
        internal static List<ProcessInfo> GetProcessesInfo(string processName)
        {
            var processes = new List<ProcessInfo>();

            try
            {
                // 直接使用WMI查询
                var processList = GetProcessesInfoByWMI(processName);
                // GetProcessesInfoByWMI drops rows without an ExecutablePath, so when every match
                // lacks one the list is empty, and the fallback below still finds those processes,
                // possibly without a path.
                if (processList.Any())
                {
                    processes.AddRange(processList);
                }

                // 如果WMI没有找到，尝试使用System.Diagnostics.Process
                if (processes.Count == 0)
                {
                    try
                    {
                        // Like the WMI results, this matches the exact name, here without ".exe".
                        var directProcesses = Process.GetProcessesByName(processName);
                        foreach (var process in directProcesses)
                        {
                            try
                            {
                                var processInfo = new ProcessInfo
                                {
                                    ProcessId = process.Id,
                                    ProcessName = process.ProcessName
                                };

                                // 尝试获取进程路径
                                string processPath = GetProcessPathByWMI(process.Id);
                                // A null from GetProcessPathByWMI leaves the three path fields
                                // null, so callers skip this process's folder but can still stop
                                // it by PID.
                                if (!string.IsNullOrEmpty(processPath))
                                {
                                    processInfo.ExePath = processPath;
                                    processInfo.Directory = Path.GetDirectoryName(processPath);
                                    processInfo.FileName = Path.GetFileName(processPath);
                                }

                                processes.Add(processInfo);
                            }
                            finally
                            {
                                // Each Process object is disposed as soon as its ID and name are
                                // copied, even when the path lookup fails.
                                process.Dispose();
                            }
                        }
                    }
                    catch
                    {
                        // 忽略错误
                    }
                }
            }
            catch
            {
                // 忽略所有异常
            }

            // Any failure returns whatever was gathered so far, possibly an empty list, but never
            // null.
            return processes;
        }

        // 使用WMI获取进程信息
        private static List<ProcessInfo> GetProcessesInfoByWMI(string processName)
        {
            var processes = new List<ProcessInfo>();

            try
            {
                // Backslashes and quotes are escaped so the name stays inside the WQL string
                // literal; '%' and '_' remain LIKE wildcards.
                string safeName = (processName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                // The query asks only for the three properties read below, and LIKE with
                // surrounding % returns every name that contains the text.
                using (var searcher = new ManagementObjectSearcher(
                    $"SELECT ProcessId, Name, ExecutablePath FROM Win32_Process WHERE Name LIKE '%{safeName}%'"))
                using (var results = searcher.Get())
                {
                    foreach (ManagementObject process in results)
                    {
                        try
                        {
                            string exePath = process["ExecutablePath"]?.ToString();
                            string name = process["Name"]?.ToString();
                            // LIKE also matches names that only contain the text, so only the
                            // exact name, with or without ".exe", is kept.
                            if (!string.IsNullOrEmpty(exePath) &&
                                (string.Equals(name, processName, StringComparison.OrdinalIgnoreCase) ||
                                 string.Equals(name, processName + ".exe", StringComparison.OrdinalIgnoreCase)))
                            {
                                // Convert.ToInt32 turns the WMI ProcessId value into an int; a
                                // failure here skips only this row.
                                var processInfo = new ProcessInfo
                                {
                                    ProcessId = Convert.ToInt32(process["ProcessId"]),
                                    ProcessName = name,
                                    ExePath = exePath,
                                    Directory = Path.GetDirectoryName(exePath),
                                    FileName = Path.GetFileName(exePath)
                                };

                                processes.Add(processInfo);
                            }
                        }
                        catch
                        {
                            // 忽略单个进程的错误
                        }
                        finally
                        {
                            // Each ManagementObject is disposed in finally, including rows that
                            // were filtered out or that threw.
                            process.Dispose();
                        }
                    }
                }
            }
            catch
            {
                // WMI查询失败
            }

            return processes;
        }

        // 查找指定目录下正在运行的可执行文件
        internal static List<ProcessInfo> FindRunningExecutablesInDirectory(string directory)
        {
            var result = new List<ProcessInfo>();

            // A folder that does not exist returns an empty list without a WMI query.
            if (!Directory.Exists(directory))
                return result;

            try
            {
                var allProcesses = GetAllRunningProcessesInfo();

                foreach (var processInfo in allProcesses)
                {
                    // Whole folder strings are compared without regard to case, so C:\App matches
                    // c:\app but not C:\App\ or C:\App\bin.
                    if (!string.IsNullOrEmpty(processInfo.Directory) &&
                        processInfo.Directory.Equals(directory, StringComparison.OrdinalIgnoreCase))
                    {
                        result.Add(processInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"扫描目录 {directory} 时发生错误: {ex.Message}");
            }

            return result;
        }

        // 使用WMI获取所有运行中进程的信息
        internal static List<ProcessInfo> GetAllRunningProcessesInfo()
        {
            // Holds every process that WMI reports with a non-empty ExecutablePath; processes
            // without one are left out.
            var processes = new List<ProcessInfo>();

            try
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ProcessId, Name, ExecutablePath FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    foreach (ManagementObject process in results)
                    {
                        try
                        {
                            string exePath = process["ExecutablePath"]?.ToString();
                            if (!string.IsNullOrEmpty(exePath))
                            {
                                var processInfo = new ProcessInfo
                                {
                                    ProcessId = Convert.ToInt32(process["ProcessId"]),
                                    ProcessName = process["Name"]?.ToString(),
                                    ExePath = exePath,
                                    Directory = Path.GetDirectoryName(exePath),
                                    FileName = Path.GetFileName(exePath)
                                };

                                processes.Add(processInfo);
                            }
                        }
                        catch
                        {
                            // 忽略单个进程的错误
                        }
                        finally
                        {
                            process.Dispose();
                        }
                    }
                }
            }
            catch
            {
                // WMI查询失败
            }

            return processes;
        }

        // 使用WMI获取进程路径
        internal static string GetProcessPathByWMI(int processId)
        {
            try
            {
                // The ID is an int written straight into the WHERE clause, so the query matches at
                // most one process.
                using (var searcher = new ManagementObjectSearcher(
                           $"SELECT ExecutablePath FROM Win32_Process WHERE ProcessId = {processId}"))
                using (var results = searcher.Get())
                {
                    // Returns the first non-empty path; no row, or an empty path, falls through to
                    // null.
                    foreach (var result in results)
                    {
                        string exePath = result["ExecutablePath"]?.ToString();
                        if (!string.IsNullOrEmpty(exePath))
                            return exePath;
                    }
                }
            }
            catch
            {
                // 忽略错误
            }

            return null;
        }

        /// <summary>
        /// Returns true once the process is gone, including when it had already exited. Escalates
        /// from closing the window to Kill and then taskkill, each wait bounded by
        /// WaitForExitTimeout. Returns false when the PID no longer resolves, because
        /// GetProcessById throws.
        /// </summary>
        internal static bool StopProcessById(int processId, bool forceKill)
        {
            try
            {
                // 先尝试优雅关闭
                using (var proc = Process.GetProcessById(processId))
                {
                    if (proc.HasExited)
                        return true;

                    // forceKill skips the window close and its wait and goes straight to Kill.
                    if (!forceKill)
                    {
                        try
                        {
                            // For a process without a main window this sends nothing, so the wait
                            // runs the full timeout before escalating.
                            proc.CloseMainWindow();
                            // Returns as soon as the process exits, so a program that responds
                            // quickly costs less than the full WaitForExitTimeout.
                            if (proc.WaitForExit(WaitForExitTimeout))
                                return true;
                        }
                        catch
                        {
                            // 优雅关闭失败，使用强制终止
                        }
                    }

                    // 强制终止
                    try
                    {
                        // Reached after a graceful close that timed out or threw, or at once when
                        // forceKill is set.
                        proc.Kill();
                        if (proc.WaitForExit(WaitForExitTimeout))
                            return true;
                    }
                    catch
                    {
                        // 强制终止也失败
                    }

                    // 如果Process.Kill失败，使用taskkill命令
                    return KillProcessByCommand(processId);
                }
            }
            catch (Exception ex)
            {
                // Covers GetProcessById failing for a PID that no longer exists, so the caller
                // gets false instead of an exception.
                Console.WriteLine($"停止进程 {processId} 失败: {ex.Message}");
                return false;
            }
        }

        // 使用系统命令终止进程
        private static bool KillProcessByCommand(int processId)
        {
            try
            {
                using (var process = new Process())
                {
                    // taskkill is started by name; /F forces the end and /PID targets only this
                    // process, not its children.
                    process.StartInfo.FileName = "taskkill";
                    process.StartInfo.Arguments = $"/F /PID {processId}";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    // Redirecting output requires UseShellExecute to be false, which is set on the
                    // line above.
                    process.StartInfo.RedirectStandardOutput = true;

                    process.Start();
                    // If the wait times out, reading ExitCode throws and the catch reports
                    // failure.
                    process.WaitForExit(WaitForExitTimeout);

                    // Exit code 0 from taskkill means it reported success; any other code gives
                    // false.
                    return process.ExitCode == 0;
                }
            }
            catch
            {
                return false;
            }
        }

        // 便捷方法：停止进程及其目录中的所有可执行文件
        public static bool StopAllRelateExe(string processName)
        {
            // Targets are force-stopped first and every executable left in their folders
            // afterwards, the reverse of the order in StopAllRelatedProcessesSmart.
            var result = StopProcessesAndGetDirectories(processName, forceKill: true);

            if (result.Directories.Any())
            {
                // Directories can repeat when several targets share a folder; that folder is then
                // scanned once per entry.
                int otherStopped = StopExecutablesInDirectories(result.Directories, forceKill: true);
                Console.WriteLine($"已停止 {otherStopped} 个同目录进程");
            }

            // 验证是否停止成功
            var remaining = Process.GetProcessesByName(processName);
            // Success is judged by name alone: any process still listed under this name, whether
            // it failed to stop or was started in the meantime, makes the result false.
            return remaining.Length == 0;
        }
    }
}
