/*
 * Copies resources embedded in the executing assembly to disk, or reads them into memory. Both
 * paths go through GetStream, which picks the first manifest resource name ending with the given
 * name, ignoring case, and yields null when none matches or lookup fails. CopyIfNotExists treats
 * an existing file of the same length as already current and skips the write. Failures are logged
 * and reported as false or null rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Install.Utilites
{
    class ResourceFile
    {
        /// <summary>
        /// Target is savePath plus saveName, or savePath plus the resource name when saveName is
        /// empty; ("7z.exe", @"C:\App") gives C:\App\7z.exe. A two-argument call binds to the other
        /// overload, not this one.
        /// </summary>
        public static bool CopyIfNotExists(string name, string savePath, string saveName="")
        {
            string saveFilePath;

            if (string.IsNullOrEmpty(saveName))
            {
                saveFilePath = Path.Combine(savePath, name);
            }
            else
            {
                saveFilePath = Path.Combine(savePath, saveName);
            }

            return CopyIfNotExists(name, saveFilePath);
        }

        public static bool CopyIfNotExists(string name, string saveFilePath)
        {
            Stream sourceStream = null;
            try
            {
                // With no matching resource the stream is null, so the Length read or the copy
                // below throws and the catch returns false.
                sourceStream = GetStream(name);

                if (File.Exists(saveFilePath))
                {
                    // Only the length is compared, so a file of the same size but different bytes
                    // is kept. A size mismatch deletes the file and rewrites it.
                    if (sourceStream.Length != new FileInfo(saveFilePath).Length)
                    {
                        File.Delete(saveFilePath);
                    }
                    else
                    {
                        sourceStream.Dispose();
                        return true;
                    }
                }

                // Creates missing parent folders first. The copy then reads the raw stream in 1 MB
                // chunks, and disposing the StreamReader also disposes sourceStream.
                Directory.CreateDirectory(Path.GetDirectoryName(saveFilePath));

                using (StreamReader sr = new StreamReader(sourceStream))
                {
                    using (FileStream fs = new FileStream(saveFilePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        byte[] buffer = new byte[1024 * 1024];
                        int len = 0;
                        while ((len = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fs.Write(buffer, 0, len);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogMessage.Write("write \"" + name + "\" to \"" + saveFilePath + "\" ex: " + ex.Message);
                sourceStream?.Dispose();
            }
            return false;
        }

        public static byte[] GetByte(string name)
        {
            try
            {
                // A missing resource gives a null stream, which throws on CopyTo; the catch logs
                // it and the method returns null.
                Stream sourceStream = GetStream(name);
                byte[] bits;
                using (MemoryStream ms = new MemoryStream())
                {
                    sourceStream.CopyTo(ms);
                    bits = ms.ToArray();
                }
                sourceStream.Dispose();
                return bits;
            }
            catch (Exception ex)
            {
                LogMessage.Write("get \"" + name + "\" buffer ex: " + ex.Message);
            }
            return null;
        }

        private static Stream GetStream(string name)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Suffix match: "7z.exe" finds a resource named Some.Namespace.7z.exe. When
                // several names end with it, the first one listed wins.
                var fullName = assembly.GetManifestResourceNames().FirstOrDefault(p => p.EndsWith(name, StringComparison.OrdinalIgnoreCase));

                if (fullName == null)
                {
                    return null;
                }

                return assembly.GetManifestResourceStream(fullName);
            }
            catch (Exception ex)
            {
                LogMessage.Write("get \"" + name + "\" stream ex: " + ex.Message);
            }
            return null;
        }
    }
}
