// Stand-in for UnityEngine.Screen and Application: a fixed 1920x1080 screen and the player's system language.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum SystemLanguage { English, Spanish }

    public static class Application
    {
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }
}
