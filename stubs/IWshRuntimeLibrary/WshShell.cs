// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), with only the members the
// installer calls. Save writes the shortcut's settings as plain text at its path, not a Windows .lnk.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string _path;

            public WshShortcut(string path)
            {
                _path = path;
            }

            public string TargetPath { get; set; }
            public string Description { get; set; }
            public string WorkingDirectory { get; set; }
            public int WindowStyle { get; set; }
            public string IconLocation { get; set; }

            public void Save()
            {
                File.WriteAllLines(_path, new[]
                {
                    "TargetPath=" + TargetPath,
                    "Description=" + Description,
                    "WorkingDirectory=" + WorkingDirectory,
                    "WindowStyle=" + WindowStyle,
                    "IconLocation=" + IconLocation,
                });
            }
        }
    }
}
