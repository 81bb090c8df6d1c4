/*
 * Extracts an archive into an output folder. It first makes sure 7z.exe from the embedded
 * resources is in the application directory, then runs a single ZIP_7z extraction pass.
 */
using System;
using System.Reflection;
using System.IO;

namespace Install.Utilites
{
    class CompressedFile
    {
        static Assembly assembly;

        static Type objType;

        static ConstructorInfo objClass;

        public static bool Decompress(string file, string output)
        {

            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe");
            ResourceFile.CopyIfNotExists("7z.exe", filePath);

            ZIP_7z ziputils = new ZIP_7z();
            return ziputils.DeCompress(file, output, 1);
        }
    }
}
