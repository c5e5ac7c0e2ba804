// Stand-in of the Android platform for running the app off-device: Android.OS, answered by the device
// in Device.cs.
using Android.StandIn;

namespace Android.OS
{
    public static class Build
    {
        public static string? Serial => Device.Serial;

        public static string? GetSerial() => Device.Serial;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Device.Api;
        }
    }

    public enum BuildVersionCodes { Q = 29 }

    public class Bundle
    {
        readonly Dictionary<string, string?> values = new();

        public void PutString(string? key, string? value) => values[key ?? ""] = value;

        public string? GetString(string? key) => values.GetValueOrDefault(key ?? "");
    }

    public static class Environment
    {
        /// <summary>All-files access, which the user gives in the settings screen.</summary>
        public static bool IsExternalStorageManager => Device.AllFilesAccess;
    }

    public sealed class Looper
    {
        Looper() { }

        public static Looper? MainLooper { get; } = new();
    }

    /// <summary>The app posts from the main thread, so the work runs at once.</summary>
    public class Handler
    {
        public Handler(Looper looper) { }

        public bool Post(Action action)
        {
            action();
            return true;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                System.Environment.Exit(0);
            }
        }
    }
}
