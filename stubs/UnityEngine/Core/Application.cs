// Stand-in for Unity's engine: Application, Screen, Time and Debug.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public static string persistentDataPath => EngineHost.PersistentDataPath;
        public static NetworkReachability internetReachability => EngineHost.InternetReachability;
        /// <summary>Frames per second of the virtual clock (Time.deltaTime = 1/targetFrameRate, 1/60 when &lt;= 0).</summary>
        public static int targetFrameRate { get => Engine.targetFrameRate; set => Engine.targetFrameRate = value; }

        /// <summary>Loads the scene the host registered under that index (EngineHost.RegisterScene).</summary>
        public static AsyncOperation LoadLevelAsync(int index) => Engine.LoadLevelAsync(index);

        /// <summary>Writes a blank PNG of the screen's size under persistentDataPath.</summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 0);
        public static void CaptureScreenshot(string filename, int superSize)
        {
            string path = Path.Combine(persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, BlankPng);
            Debug.Log("Screenshot saved: " + path + (superSize > 1 ? " (x" + superSize + ")" : ""));
        }

        // A 1x1 transparent PNG.
        static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    }

    public static class Screen
    {
        public static int width => EngineHost.ScreenWidth;
        public static int height => EngineHost.ScreenHeight;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    /// <summary>The virtual clock: one fixed step a frame.</summary>
    public static class Time
    {
        public static float deltaTime => Engine.StepSize;
        public static float time => (float)Engine.time;
    }

    /// <summary>Writes to the console and raises EngineHost.Log.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(Text(message));
        public static void LogWarning(object message) => Write("Warning: " + Text(message));
        public static void LogError(object message) => Write("Error: " + Text(message));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write("Exception: " + exception);

        static string Text(object message) => message == null ? "Null" : message.ToString();
        static void Write(string line) => EngineHost.Write(line);
    }
}
