/*
 * Stops running processes by name, along with any other executables running from the same
 * directories. Each matched process's directory goes into a shared set, and with recursive set its
 * subdirectories are added as well. Executables running from those directories are stopped first,
 * skipping the matched processes themselves. The matched processes are stopped last. Progress goes
 * to the console, and the returned counts include only stops that reported success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Install.Utilites
{
    public class AdvancedProcessManager
    {
        // 批量停止多个相关进程
        public class BatchStopResult
        {
            public int TargetProcessesStopped { get; set; }
            public int OtherProcessesStopped { get; set; }
            public int TotalStopped => TargetProcessesStopped + OtherProcessesStopped;
            public List<ProcessManager.ProcessInfo> ProcessInfos { get; set; } = new List<ProcessManager.ProcessInfo>();
        }

        public static BatchStopResult StopMultipleProcesses(
            List<string> processNames, 
            bool recursive = false, 
            bool forceKill = false)
        {
            var result = new BatchStopResult();
            // Ignoring case means a directory reached through several processes, or again through
            // recursion, is scanned only once.
            var allDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            
            foreach (var processName in processNames)
            {
                Console.WriteLine($"\n处理进程: {processName}");
                
                var processInfos = ProcessManager.GetProcessesInfo(processName);
                // A name with no match adds nothing to the directories or the results.
                if (processInfos.Count == 0)
                {
                    Console.WriteLine($"  未找到进程");
                    continue;
                }
                
                foreach (var processInfo in processInfos)
                {
                    if (!string.IsNullOrEmpty(processInfo.Directory))
                    {
                        allDirectories.Add(processInfo.Directory);
                        
                        if (recursive)
                        {
                            // Subdirectories go into the same set, so executables anywhere below
                            // the directory are also stopped later.
                            ProcessManager.CollectSubDirectories(processInfo.Directory, allDirectories);
                        }
                    }
                }
                
                result.ProcessInfos.AddRange(processInfos);
            }
            
            Console.WriteLine($"\n总计: 找到 {result.ProcessInfos.Count} 个目标进程，{allDirectories.Count} 个相关目录");
            
            // 查找所有相关目录中的进程
            foreach (var directory in allDirectories)
            {
                var processesInDir = ProcessManager.FindRunningExecutablesInDirectory(directory);
                foreach (var exeInfo in processesInDir)
                {
                    // 检查是否是目标进程
                    bool isTargetProcess = result.ProcessInfos.Any(p => p.ProcessId == exeInfo.ProcessId);

                    // Because of the short-circuit, targets are never stopped here, and a failed
                    // stop is not counted.
                    if (!isTargetProcess && ProcessManager.StopProcessById(exeInfo.ProcessId, forceKill))
                    {
                        result.OtherProcessesStopped++;
                        Console.WriteLine($"✓ 已停止相关进程: {exeInfo.FileName} (PID: {exeInfo.ProcessId})");
                    }
                }
            }
            
            // 最后停止目标进程
            foreach (var targetProcess in result.ProcessInfos)
            {
                // TargetProcessesStopped counts only successful stops: with 3 processes found and
                // 1 failing, it ends at 2.
                if (ProcessManager.StopProcessById(targetProcess.ProcessId, forceKill))
                {
                    result.TargetProcessesStopped++;
                    Console.WriteLine($"✓ 已停止目标进程: {targetProcess.ProcessName} (PID: {targetProcess.ProcessId})");
                }
            }
            
            return result;
        }
    }
}
