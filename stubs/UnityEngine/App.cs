// Stand-in for Unity's UnityEngine.Application, Debug, Screen, QualitySettings, Handheld and
// related enums (not Unity's code). Logs go to the console and to Application.logMessageReceived.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13, Android = 11 }
    public enum ThreadPriority { BelowNormal = 1 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static bool quit;
        public static bool isPlaying => true;
        /// <summary>
        /// Always "1.0" in this stub, while Unity returns the version set in the project's Player
        /// Settings.
        /// </summary>
        public static string version => "1.0";
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        /// <summary>From the OS culture; the invariant (C/POSIX) culture reads as English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
                if (c.TwoLetterISOLanguageName == "zh") return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                while (!c.IsNeutralCulture && !c.Parent.Equals(CultureInfo.InvariantCulture)) c = c.Parent;
                return Enum.TryParse(c.EnglishName.Split(' ')[0], out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only prints the address here; Unity opens it with the system's default handler, such as
        /// the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("[Application] OpenURL " + url);
        /// <summary>
        /// Sets a flag and prints instead of ending the process, unlike a Unity player, which
        /// quits.
        /// </summary>
        public static void Quit() { quit = true; Console.WriteLine("[Application] Quit"); }

        /// <summary>Like Unity's, this event is raised for logs made on the main (loop) thread only.</summary>
        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            if (Engine.loopThread == null || Engine.loopThread == System.Threading.Thread.CurrentThread) logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(LogType type, string msg, string stack)
        {
            string prefix = type switch { LogType.Warning => "[warning] ", LogType.Error => "[error] ", LogType.Exception => "[exception] ", LogType.Assert => "[assert] ", _ => "" };
            lock (gate) Console.WriteLine(prefix + msg);
            Application.Raise(msg, stack, type);
        }
        static string Str(object o) => o == null ? "Null" : o.ToString();
        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        /// <summary>
        /// In this overload and the other ones taking `context`, the context object is dropped;
        /// Unity's editor uses it to highlight that object when the log entry is selected.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
        public static void LogError(object message) => Write(LogType.Error, Str(message), Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), Environment.StackTrace);
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " " + exception.StackTrace?.Split('\n')[0].Trim(), exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>Nothing is drawn here.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub, whereas Unity reports the current screen or window
        /// size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class QualitySettings
    {
        public static int pixelLightCount { get; set; } = 4;
        public static int masterTextureLimit { get; set; }
        public static int antiAliasing { get; set; }
    }

    public static class Handheld
    {
        /// <summary>There is no motor here: it prints.</summary>
        public static void Vibrate() => Console.WriteLine("[Handheld] Vibrate");
    }
}
