/*
 * Runs a single instance of the installer, and only when it is given command-line arguments. The
 * constructor sets process-wide HTTPS rules before anything else runs. OnStartup first checks for
 * another process with the same name and, if it finds one, brings that process's window to the
 * front and shuts down. Otherwise it registers the crash, dispatcher and exit logging handlers,
 * passes the arguments to SoftwareConfig, and shows MainWindow modally with a view model from
 * CacheTool.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using System.Windows.Threading;
using Install.Utilites;
using Install.View;
using TraceModule;
using TraceModule.Enum;
namespace Install
{
    public partial class App : Application
    {
        [DllImport("User32.dll", SetLastError = false)]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Passed to ShowWindowAsync so that a minimized or hidden window is restored to its normal
        /// size and position.
        /// </summary>
        private const int SW_SHOWNORMAL = 1;
        public App()
        {
            // Process-wide: every HTTPS request made through ServicePointManager is checked by
            // OnServerCertificateValidation.
            ServicePointManager.ServerCertificateValidationCallback = OnServerCertificateValidation;
            // The compound assignment keeps any protocols already enabled and adds TLS 1.1 and
            // 1.2.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (ProcessHasBeenlaunched(e))
            {
                Current.Shutdown();
                return;
            }
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Exit is hooked before the argument check, so a run with no arguments still logs
            // "install exit" without a matching "install start".
            Current.Exit += Current_Exit;
            if (e.Args.Length == 0)
            {
                Current.Shutdown();
                return;
            }
            LogMessage.Write("----------------------------------------------------------------");
            LogMessage.Write("install start");
            SoftwareConfig.HandleStartupArg(e);
            var mainWindow = new MainWindow();
            mainWindow.DataContext = CacheTool.GetMainWindowViewModel();
            // ShowDialog blocks until the main window closes, so OnStartup returns only after the
            // install UI is done.
            mainWindow.ShowDialog();
        }
        private bool ProcessHasBeenlaunched(StartupEventArgs e)
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            try
            {
                var processes = Process.GetProcesses();
                string appProcessName = Process.GetCurrentProcess().ProcessName;
                var instances = from p in processes
                                    where p.ProcessName == appProcessName
                                    select p;
                // The list includes the current process, so a count of 2 means one other copy with
                // the same name is already running.
                if (instances != null && instances.Count() > 1)
                {
                    Trace.TraceWarning("program has started");
                    // Picks a same-named process other than this one. If none is found, the method
                    // still returns true.
                    var initialProcess = instances.FirstOrDefault(p => p.Id != Process.GetCurrentProcess().Id);
                    if (initialProcess != null)
                    {
                        Trace.TraceWarning("Set Window Foreground");
                        HandleRunningInstanceForeground(initialProcess);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // If the process list cannot be read, the method returns false and this instance
                // continues.
                return false;
            }
        }
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            LogMessage.Write("install exit");
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var appDomain = sender as AppDomain;
            var error = e.ExceptionObject as Exception;
            LogMessage.Write("!!!!!! Crash Infomation !!!!!!");
            LogMessage.Write("version: " + SoftwareConfig.GAVersion);
            LogMessage.Write("run path: " + appDomain.SetupInformation.ApplicationBase);
            LogMessage.Write("message: " + error.Message);
            LogMessage.Write("stack trace: " + error.StackTrace);
            LogMessage.Write("!!!END!!!");
            // Besides writing to the local log, sends a crash event whose detail string ends with
            // the exception message.
            TracingUserAction.Instance.SubmitAction(EventCategory.Install, EventAction.Crash, "install_finished=failed#crashed:" + error.Message, null, false);
        }
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running. Unlike the domain
            // handler, this one only logs and sends no tracking event.
            e.Handled = true;
            LogMessage.Write("!!!!!! Dispathcer Exception !!!!!!");
            LogMessage.Write("version: " + SoftwareConfig.GAVersion);
            LogMessage.Write("message: " + e.Exception.Message);
            LogMessage.Write("stack trace: " + e.Exception.StackTrace);
            LogMessage.Write("!!!END!!!");
        }
        private bool OnServerCertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error rejects the certificate; only the first chain status is written to
            // the trace.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                var message = new System.Text.StringBuilder();
                if (chain != null && chain.ChainStatus.Length > 0)
                {
                    message.AppendLine("certificate validate infomation: " + chain.ChainStatus[0].StatusInformation);
                }
                else
                {
                    message.AppendLine("certificate validate error");
                }
                Trace.TraceWarning(message.ToString());
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        /// <summary>
        /// Restores the window of the other copy with SW_SHOWNORMAL, then asks for it to be the
        /// foreground window.
        /// </summary>
        public static void HandleRunningInstanceForeground(Process instance)
        {
            ShowWindowAsync(instance.MainWindowHandle, SW_SHOWNORMAL);
            SetForegroundWindow(instance.MainWindowHandle);
        }
    }
}
