namespace Install.Utilites
{
    /// <summary>
    /// The names the installer writes under, kept apart so that uninstall.exe compiles the same
    /// ones and removes what the installer wrote.
    /// </summary>
    partial class SoftwareConfig
    {
        // 内置软件
        public const string Publisher  = "calriVio Inc.";
        public const string Company = "calriVio";
        public const string SoftwareName = "FocuSee";
        public const string StartupExeName = SoftwareName+".exe";                   // 快捷方式的启动文件名
        public const string UninstallExeName = "uninstall.exe";               // 卸载的启动文件名

        // Url
        public const string URLGuide = "https://focusee.calrivio.com/guide/basic-information.htm  ";
        public const string URLAbout = "https://focusee.calrivio.com/";
        public const string URLUpdateInfo = "https://focusee.calrivio.com/";
    }
}
