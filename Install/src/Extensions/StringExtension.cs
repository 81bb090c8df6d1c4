/*
 * String extension helpers for the installer: open a path or URL through Process.Start, delete a
 * file, and test whether a file or directory exists. Null or empty input makes each one do nothing
 * or return false. Start and delete failures are written through LogMessage.Write instead of being
 * thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Install.Extensions
{
    public static class StringExtension
    {
        public static void EXTOpenWeb(this string url)
        {
            // Empty input returns before Process.Start, so nothing is launched and nothing is
            // logged.
            if (String.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                // Any failure to start is logged together with the url and is not rethrown.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Install.Utilites.LogMessage.Write("open \"" + url + "\" ex: " + ex.Message);
            }
        }


        /// <summary>
        /// 删除文件
        /// </summary>
        public static void EXTDeleteFile(this string file)
        {
            try
            {
                // File.Exists returns false for null, empty or invalid paths, so those skip the
                // delete without throwing; an exception from Delete is only logged.
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Install.Utilites.LogMessage.Write("delete \"" + file + "\" ex: " + ex.Message);
            }
        }

        /// <summary>
        /// 文件是否存在
        /// </summary>
        public static bool EXTFileExists(this string file)
        {
            if (String.IsNullOrEmpty(file))
            {
                return false;
            }

            return File.Exists(file);
        }

        /// <summary>
        /// 文件夹是否存在
        /// </summary>
        public static bool EXTDirectoryExists(this string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            return Directory.Exists(path);
        }
    }
}
