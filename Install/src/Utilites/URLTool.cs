/*
 * Opens a URL through the shell's default handler, ignoring empty input and swallowing any error
 * when launching it.
 */
using System;
using System.Diagnostics;

namespace Install.Utilites
{
    class URLTool
    {
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {

            }
        }
    }
}
