/*
 * Wraps the 7z.exe command-line tool. Compress and DeCompress run it one or more times through
 * RunProcess. RunProcess launches 7z.exe hidden from the application directory and logs its
 * output. It turns -bsp1 percentage lines into ProgressEvent calls and error lines into ErrorEvent
 * calls. It ends all 7z processes when it sees the success line or an overwrite prompt.
 * Completeness instead runs a copy under the x86_7z subfolder through cmd.exe via ExecuteCmd and
 * checks the captured text. Both events are raised on the threads that read process output, not on
 * the caller's thread.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Linq;

namespace Install.Utilites
{
    public class ZIP_7z
    {
        #region 属性定义
        public const string Format_7Z = "-t7z";
        public const string Format_GZIP = "-tgzip";
        public const string Format_ZIP = "-tzip";
        public const string Format_BZIP2 = "-tbzip2 ";
        public const string Format_TAR = "-ttar";
        /// <summary>
        /// iso压缩格式
        /// </summary>
        public const string Format_ISO = "-tiso";
        /// <summary>
        /// 实时压缩（ios格式） 
        /// </summary>
        public const string Format_UDF = "-tudf";
        #endregion

        #region 压缩文件方法		

        /// <summary>
        /// 压缩方法
        /// </summary>
        /// <param name="filePath">要压缩的文件夹路径</param>
        /// <param name="tagDirPath">保存路径</param>
        /// <param name="time">执行时间数</param>
        /// <returns></returns>
        public bool Compress(string filePath, string tagDirPath, int time)
        {
            bool flag = false;
            // An existing archive is removed first, so the add command builds a fresh file instead
            // of adding to the old one.
            FileInfo zipFile = new FileInfo(tagDirPath);
            if (zipFile.Exists)
            {
                zipFile.Delete();
            }

            // Every pass but the last adds filePath\* to the archive, with a 500 ms pause after
            // it. Only the last pass kills running 7z processes, checks the folder, adds again and
            // judges success by whether the archive exists. A time of 0 skips the loop and returns
            // false.
            for (int i = 0; i < time; i++)
            {
                if (i != (time - 1))
                {
                    string arguments = string.Format("a \"{0}\" \"{1}\\*\" -bsp1", tagDirPath, filePath);
                    if (!RunProcess(arguments))
                    {
                        flag = false;
                        break;
                    }
                    Thread.Sleep(500);
                }

                else if (Directory.Exists(filePath))
                {
                    KillProcess();
                    string arguments = string.Format("a \"{0}\" \"{1}\\*\" -bsp1", tagDirPath, filePath);

                    if (!RunProcess(arguments))
                    {
                        flag = false;
                        break;
                    }
                    Thread.Sleep(500);

                    if (new FileInfo(tagDirPath).Exists)
                    {
                        flag = true;
                    }
                }
                else
                {
                    Trace.TraceInformation("Compress File Not Exsit.");
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// 解压方法
        /// </summary>
        /// <param name="filePath">解压文件路径</param>
        /// <param name="tagDirPath">保存路径</param>
        /// <param name="time">执行时间数</param>
        /// <returns></returns>
        public bool DeCompress(string filePath, string tagDirPath, int time)
        {
            bool flag = false;
            LogMessage.Write("extract \"" + filePath + "\" to \"" + tagDirPath + "\"");

            // Passes before the last unwrap nested archives. With time 2 and a.tar.gz, pass one
            // extracts a.tar into tagDirPath and repoints filePath to tagDirPath\a.tar, which the
            // last pass extracts. With time 1, as CompressedFile uses, only the last-pass branch
            // runs.
            for (int i = 0; i < time; i++)
            {
                if (i != (time - 1))
                {
                    string arguments = string.Format("x \"{0}\" -o\"{1}\" -r -bsp1", filePath, tagDirPath);

                    if (!RunProcess(arguments))
                    {
                        flag = false;
                        break;
                    }

                    filePath = Path.Combine(tagDirPath, Path.GetFileNameWithoutExtension(filePath));
                    Thread.Sleep(500);
                }

                else if (File.Exists(filePath))
                {
                    // Ends any 7z process still running before the final extraction starts.
                    KillProcess();
                    string arguments = string.Format("x \"{0}\" -o\"{1}\" -r -bsp1", filePath, tagDirPath);

                    if (!RunProcess(arguments))
                    {
                        flag = false;
                        break;
                    }
                    Thread.Sleep(500);
                    DirectoryInfo dir = new DirectoryInfo(tagDirPath);

                    // Success means the output folder holds any file or subfolder, so content
                    // already there before extraction also counts.
                    if ((dir.GetFiles().Length + dir.GetDirectories().Length) == 0)
                    {
                        Trace.TraceInformation("DeCompress File Failed.");
                        flag = false;
                    }
                    else
                    {
                        Trace.TraceInformation("DeCompress File Success.");
                        flag = true;
                    }
                }
                else
                {
                    Trace.TraceInformation("DeCompress File Not Exsit.");
                    flag = false;
                }
            }
            return flag;
        }

        /// <summary>
        /// 压缩文件为非.7z文件
        /// </summary>
        /// <param name="strInDirectoryPath">要压缩文件文件路径</param>
        /// <param name="strOutFilePath">压缩后的文件路径</param>
        /// <param name="format">压缩格式</param>
        public bool CompressDirectory(string strInDirectoryPath, string strOutFilePath, string format)
        {
            bool isOk = false;
            // Success requires 7z to start and exit and the output file to exist afterwards; 7z's
            // exit code is not read.
            string arguments = string.Format(" a {0} {1}  -r", strOutFilePath, strInDirectoryPath);

            if (RunProcess(arguments))
            {
                if (File.Exists(strOutFilePath))
                {
                    isOk = true;
                }
                else
                {
                    isOk = false;
                }
            }
            else
            {
                isOk = false;
            }
            return isOk;
        }

        /// <summary>
        /// 调用7z命令压缩或解压文件
        /// </summary>
        /// <param name="arguments">启动进程的命令</param>
        private bool RunProcess(string arguments)
        {
            bool flag = false;
            string exeFile = "7z.exe";
            
            // 7z.exe must already be in the application directory; CompressedFile.Decompress
            // copies it there from resources before extracting.
            string tool7z = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeFile);
            if (!File.Exists(tool7z))
            {
                LogMessage.Write(exeFile + " is not exsists");
                return flag;
            }
            
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = tool7z;
            startInfo.Arguments = arguments;
            Trace.TraceInformation(string.Format("{0} {1}", tool7z, arguments));
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // Both streams are redirected and read asynchronously below, so the handlers see each
            // line as 7z writes it.
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            process.StartInfo = startInfo;

            try
            {
                #region 异步委托
                process.OutputDataReceived += (s, e) =>
                {
                    Trace.TraceInformation(e.Data ?? "");
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        LogMessage.Write("extract msg: " + e.Data);
                    }
                    
                    // With -bsp1, 7z prints lines such as " 45% 3 - file". The text before the
                    // first % parses to 45, which is passed to ProgressEvent; lines whose prefix
                    // is not a number are skipped.
                    if (!string.IsNullOrEmpty(e.Data) && e.Data.Contains("%"))
                    {
                        if (double.TryParse(e.Data.Split('%')[0], out var pc))
                        {
                            ProgressEvent?.Invoke(pc);
                        }
                    }
                    // Both the overwrite prompt and the final success line end every 7z process,
                    // which lets WaitForExit below return.
                    if (e.Data != null && e.Data.Contains("Would you like to replace the existing file"))
                    {
                        KillProcess();
                    }

                    if (e.Data != null && e.Data.Contains("Everything is Ok"))
                    {
                        KillProcess();
                    }
                };

                process.ErrorDataReceived += (s, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        LogMessage.Write("extract error msg: " + e.Data);
                    }
                    // This handler is also called with null once the error stream closes, and that
                    // null is passed on to ErrorEvent.
                    ErrorEvent?.Invoke(e.Data);
                };
                #endregion

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                // True means only that 7z started and exited, so callers check the result on disk.
                flag = true;
            }
            catch (Exception ex)
            {
                LogMessage.Write("extract failed: " + ex.Message);
                Trace.TraceError("Decompress error:" + ex.Message);
                flag = false;
            }
            process.Dispose();
            return flag;
        }

        /// <summary>
        /// 手动终止7z进程
        /// </summary>
        public void KillProcess()
        {
            try
            {
                // Ends every process named 7z that this process can see, not only the one
                // RunProcess started. Any failure is ignored.
                Process[] arrayProcess = Process.GetProcessesByName("7z");
                if (arrayProcess != null && arrayProcess.Count() > 0)
                {
                    foreach (Process delProcess in arrayProcess)
                    {
                        delProcess.Kill();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 查看
        /// </summary>
        /// <param name="archivePath"></param>
        /// <returns></returns>
        public bool Completeness(string archivePath)
        {
            string exeFile = "7z.exe";
            string tool7z = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "x86_7z", exeFile);

            // Paths containing quotes or cmd.exe control characters are refused with false,
            // because the command line below is passed through the shell.
            if (!string.IsNullOrEmpty(archivePath) && archivePath.IndexOfAny(new[] { '"', '%', '&', '|', '<', '>', '^', '\r', '\n' }) >= 0)
            {
                return false;
            }
           
            string arguments = "\"" + tool7z + "\" t \"" + archivePath + "\"  test";
            string cmdout = ExecuteCmd(arguments);
            // True only when cmd echoed 7z's success line; a missing tool and a failed test both
            // give false.
            return cmdout.Contains("Everything is Ok");
        }


        /// <summary>
        /// 执行Cmd命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public string ExecuteCmd(string cmd)
        {
            Process process = new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            process.Start();
            // Appending &exit makes cmd.exe quit after the command, so ReadToEnd on its output can
            // reach the end of the stream.
            process.StandardInput.WriteLine(cmd + "&exit");
            process.StandardInput.AutoFlush = true;
            string outPut = process.StandardOutput.ReadToEnd();
            Trace.TraceInformation(string.Format("7z Completeness : {0}", outPut));
            string outError = process.StandardError.ReadToEnd();
            Trace.TraceInformation(string.Format("7z error : {0}", outError));

            process.WaitForExit();
            process.Close();
            return outPut;
        }

        #endregion

        #region 与界面交互事件委托
        /// <summary>
        /// 压解缩进度条委托
        /// </summary>
        public event Action<double> ProgressEvent;

        /// <summary>
        /// 压解缩错误委托
        /// </summary>
        public event Action<string> ErrorEvent;
        #endregion
    }
}
