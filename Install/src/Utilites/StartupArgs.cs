/*
 * Carries a version string and a source string, each with a default.
 */
namespace Install.Utilites
{
    class StartupArgs
    {
        public string GAVersion { get; set; } = "1.0.0.0";
        public string GASource { get; set; } = "calrivio";
    }
}
