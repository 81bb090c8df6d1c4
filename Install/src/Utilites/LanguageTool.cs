/*
 * Loads one language's strings and merges them into the application's resources for the views,
 * falling back to English when the requested file cannot be loaded. LoadResource must run before
 * GetResourceObject or GetResourceString return anything; until then both return null. Load logs
 * each failure and returns null, so the fallback step can try English next.
 */
using System;
using System.Windows;

namespace Install.Utilites
{
    /// <summary>
    /// Loads the strings of one language from Resource/Language/{lang}.xaml, falling back to
    /// English, and merges them into the application's resources for the views.
    /// </summary>
    public class LanguageTool
    {
        private static LanguageTool _instance;
        private static object _lockInit = new object();
        private static ResourceDictionary _resource;

        public static string Language { get; private set; } = "en";

        public static LanguageTool Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The second null check inside the lock keeps two threads that both saw null
                    // from creating two instances.
                    lock (_lockInit)
                    {
                        if (_instance == null)
                            _instance = new LanguageTool();
                    }
                }
                return _instance;
            }
        }

        public void LoadResource(string lang)
        {
            // Language keeps the requested name even when the English fallback is what actually
            // loaded, e.g. "fr" with en.xaml in use.
            Language = lang;
            _resource = Load(lang) ?? Load("en");
            if (_resource != null)
            {
                // Each call appends another dictionary, and WPF searches merged dictionaries from
                // the last one added, so the latest load wins for keys that appear in more than
                // one.
                Application.Current?.Resources.MergedDictionaries.Add(_resource);
            }
        }

        private static ResourceDictionary Load(string lang)
        {
            try
            {
                // Setting Source reads the compiled pack resource at once, so a missing language
                // file throws here and lands in the catch.
                return new ResourceDictionary { Source = new Uri($"pack://application:,,,/Install;component/src/Resource/Language/{lang}.xaml") };
            }
            catch (Exception ex)
            {
                LogMessage.Write("load language <" + lang + ">: " + ex.Message);
                return null;
            }
        }

        public static object GetResourceObject(string key)
        {
            // Null before any load succeeds, and null for a key the loaded dictionary lacks.
            return _resource?[key];
        }

        public static string GetResourceString(string key)
        {
            return GetResourceObject(key)?.ToString();
        }
    }
}
