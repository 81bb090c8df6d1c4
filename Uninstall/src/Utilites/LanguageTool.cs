using System.Windows;

namespace Uninstall.Utilites
{
    /// <summary>
    /// The strings come from Resource/Language/en.xaml, which App.xaml merges; English is the only
    /// language shipped.
    /// </summary>
    static class LanguageTool
    {
        public static string Language { get; } = "en";

        public static string GetResourceString(string key)
        {
            return Application.Current?.TryFindResource(key) as string;
        }
    }
}
