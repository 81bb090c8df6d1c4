using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace Install.Utilites
{
    /// <summary>
    /// Работа с интернет-ресурсами
    /// </summary>
    public static class WebTool
    {
        #region API

        /// <summary>
        /// CharSet.Unicode binds the wide variant, so the address keeps every character.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "ShellExecute", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Команды отображения окна
        /// </summary>
        private enum ShowWindowCommands
        {
            #region Enum Fields

            /// <summary>
            /// The SW_HIDE.
            /// </summary>
            SW_HIDE = 0,

            /// <summary>
            /// The SW_SHOWNORMAL.
            /// </summary>
            SW_SHOWNORMAL = 1,

            /// <summary>
            /// The SW_NORMAL.
            /// </summary>
            SW_NORMAL = 1,

            /// <summary>
            /// The SW_SHOWMINIMIZED.
            /// </summary>
            SW_SHOWMINIMIZED = 2,

            /// <summary>
            /// The SW_SHOWMAXIMIZED.
            /// </summary>
            SW_SHOWMAXIMIZED = 3,

            /// <summary>
            /// The SW_MAXIMIZE.
            /// </summary>
            SW_MAXIMIZE = 3,

            /// <summary>
            /// The SW_SHOWNOACTIVATE.
            /// </summary>
            SW_SHOWNOACTIVATE = 4,

            /// <summary>
            /// The SW_SHOW.
            /// </summary>
            SW_SHOW = 5,

            /// <summary>
            /// The SW_MINIMIZE.
            /// </summary>
            SW_MINIMIZE = 6,

            /// <summary>
            /// The SW_SHOWMINNOACTIVE.
            /// </summary>
            SW_SHOWMINNOACTIVE = 7,

            /// <summary>
            /// The SW_SHOWNA.
            /// </summary>
            SW_SHOWNA = 8,

            /// <summary>
            /// The SW_RESTORE.
            /// </summary>
            SW_RESTORE = 9,

            /// <summary>
            /// The SW_SHOWDEFAULT.
            /// </summary>
            SW_SHOWDEFAULT = 10,

            /// <summary>
            /// The SW_MAX.
            /// </summary>
            SW_MAX = 10,

            #endregion //Enum Fields
        }
        /// <summary>
        /// Открытие интернет-страницы в браузере по умолчанию
        /// </summary>
        /// <param name="url">указатель на интернет ресурс</param>
        public static void OpenWebPage(string url)
        {
            // A null or empty address starts no task at all. A string of only spaces still goes
            // through.
            if (!string.IsNullOrEmpty(url))
            {
                // This runs on a pool thread so the caller never waits for the browser. The task
                // is not returned, so the caller cannot await it or learn the outcome.
                Task.Factory.StartNew(
                    () => {
                        // Every exception is swallowed inside the task, so the task never faults.
                        try
                        {
                            // The shell picks the default handler for the address. There is no
                            // owner window, and the return code is not read.
                            ShellExecute(IntPtr.Zero, "open", url, null, null, (int)ShowWindowCommands.SW_SHOW);
                        }
                        catch (Exception)
                        {
                        }
                    });
            }
        }

        #endregion
    }
}
