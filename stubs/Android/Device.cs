// Stand-in of the Android platform for running the app off-device: the device itself, which the host
// and the tests drive. It holds the API level, the installed packages, the permissions and their
// prompt, the screens and dialogs shown, and the main thread's message queue.
using System.Collections.Concurrent;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;

namespace Android.StandIn
{
    public enum Answer { Allow, Deny, Never }

    /// <summary>A system screen (settings, installer, uninstaller) that an intent opened.</summary>
    public record SystemScreen(Content.Intent Intent, int RequestCode);

    /// <summary>The app's OS version checks, answered from the device's API level.</summary>
    public static class OperatingSystem
    {
        public static bool IsAndroidVersionAtLeast(int major) => Device.Api >= major;
    }

    public static class Device
    {
        internal static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly IEnumerable<string> Runtime = "READ_PHONE_STATE READ_EXTERNAL_STORAGE WRITE_EXTERNAL_STORAGE READ_MEDIA_IMAGES POST_NOTIFICATIONS"
            .Split(' ').Select(p => "android.permission." + p);
        internal static readonly Dictionary<string, (string? Version, byte[]? Signer, bool Launcher)> Packages = new();
        internal static string Package = "", Authority = "", ProviderPaths = "", AppDir = "", Assets = "";
        static HashSet<string> declared = new(), granted = new(), deniedOnce = new(), neverAsk = new();
        static (Activity Activity, string[] Permissions, int Code)? request;
        static BlockingCollection<Action> queue = new();
        static bool home;

        public static int Api { get; private set; }
        public static bool AllFilesAccess { get; set; }
        public static string AndroidId => MachineId[..16];
        public static string Serial => MachineId[16..28].ToUpperInvariant();
        static string MachineId => File.ReadAllText("/etc/machine-id").Trim();

        /// <summary>The permissions the open prompt asks for, or null.</summary>
        public static string[]? Prompt { get; private set; }

        /// <summary>The screens from bottom to top: activities and <see cref="SystemScreen"/>s.</summary>
        public static List<object> Screens { get; } = new();

        public static List<Dialog> Dialogs { get; } = new();

        /// <summary>A fresh device at the API level; the calling thread becomes its main thread.</summary>
        public static void Boot(int api)
        {
            Api = api;
            Packages.Clear();
            Screens.Clear();
            Dialogs.Clear();
            (deniedOnce, neverAsk, request, Prompt, home, AllFilesAccess) = (new(), new(), null, null, false, false);
            queue = new();
            SynchronizationContext.SetSynchronizationContext(new MainThread());
        }

        /// <summary>
        /// Installs the app from its folder (manifest and resources) with the assets of the given folder.
        /// </summary>
        public static void Install(string appDir, string assets)
        {
            var manifest = XElement.Load(Path.Combine(appDir, "Properties", "AndroidManifest.xml"));
            var provider = manifest.Descendants("provider").Single();
            (AppDir, Assets, Package) = (appDir, assets, (string)manifest.Attribute("package")!);
            Authority = (string)provider.Attribute(A + "authorities")!;
            ProviderPaths = ((string)provider.Element("meta-data")!.Attribute(A + "resource")!).Replace("@xml/", "");
            declared = manifest.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name")!).ToHashSet();
            granted = declared.Except(Runtime).ToHashSet();
            InstallPackage(Package, (string?)manifest.Attribute(A + "versionName"), null, true);
        }

        public static void InstallPackage(string name, string? version, byte[]? signer, bool launcher) =>
            Packages[name] = (version, signer, launcher);

        public static void Start(Type activity)
        {
            var created = (Activity)Activator.CreateInstance(activity)!;
            Cover();
            Screens.Add(created);
            created.OnCreate(null);
            Settle();
        }

        internal static void Open(Content.Intent intent, int requestCode)
        {
            Cover();
            Screens.Add(new SystemScreen(intent, requestCode));
        }

        /// <summary>Closes the top screen and returns to the one below.</summary>
        public static void Back()
        {
            Screens.RemoveAt(Screens.Count - 1);
            Settle();
        }

        /// <summary>The user leaves the app (home); <see cref="Resume"/> brings it back.</summary>
        public static void Pause()
        {
            home = true;
            Cover();
        }

        public static void Resume()
        {
            home = false;
            Settle();
        }

        internal static bool Granted(string permission) => granted.Contains(permission);

        internal static bool Rationale(string permission) =>
            deniedOnce.Contains(permission) && !granted.Contains(permission) && !neverAsk.Contains(permission);

        internal static void Request(Activity activity, string[] permissions, int code)
        {
            request = (activity, permissions, code);
            Prompt = permissions.Distinct().Where(p => declared.Contains(p) && !granted.Contains(p) && !neverAsk.Contains(p)).ToArray();
            Pause(activity, false);
            if (Prompt.Length == 0)
            {
                Answer();
            }
        }

        /// <summary>Answers the prompt, one answer a permission in its order, or one for all.</summary>
        public static void Answer(params Answer[] answers)
        {
            var (activity, permissions, code) = request!.Value;
            for (var i = 0; i < Prompt!.Length; i++)
            {
                var set = answers[Math.Min(i, answers.Length - 1)] switch
                {
                    StandIn.Answer.Allow => granted,
                    StandIn.Answer.Deny => deniedOnce,
                    _ => neverAsk
                };
                set.Add(Prompt[i]);
            }
            (request, Prompt) = (null, null);
            activity.OnRequestPermissionsResult(code, permissions,
                permissions.Select(p => granted.Contains(p) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied).ToArray());
            Settle();
        }

        /// <summary>Runs work on the main thread.</summary>
        public static void Post(Action work) => queue.Add(work);

        /// <summary>
        /// Runs the main thread's work, on the calling thread, until the condition holds (true) or the time
        /// is up (false); a negative time waits for ever.
        /// </summary>
        public static bool Loop(Func<bool> until, int milliseconds)
        {
            var end = System.Environment.TickCount64 + milliseconds;
            while (!until())
            {
                var left = milliseconds < 0 ? -1 : (int)Math.Max(0, end - System.Environment.TickCount64);
                if (!queue.TryTake(out var work, left))
                {
                    return false;
                }
                work();
            }
            return true;
        }

        internal static XElement Xml(string folder, string name) =>
            XElement.Load(Path.Combine(AppDir, "Resources", folder, name + ".xml"));

        internal static string Name(Type type, int id) =>
            type.GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue()! == id)?.Name
            ?? throw new Resources.NotFoundException($"{type.Name} 0x{id:x}");

        internal static int Id(Type type, string name) =>
            (int)(type.GetField(name) ?? throw new Resources.NotFoundException($"{type.Name} {name}")).GetRawConstantValue()!;

        internal static string String(string name) =>
            Xml("values", "strings").Elements("string").FirstOrDefault(e => (string?)e.Attribute("name") == name)?.Value
            ?? throw new Resources.NotFoundException("string " + name);

        static object? Top => Screens.LastOrDefault();

        /// <summary>A new screen covers the top activity: it pauses and stops.</summary>
        static void Cover()
        {
            if (Top is Activity activity)
            {
                Pause(activity, true);
            }
        }

        static void Pause(Activity activity, bool stop)
        {
            if (activity.Resumed)
            {
                activity.Resumed = false;
                activity.OnPause();
            }
            activity.Stopped |= stop;
        }

        /// <summary>
        /// The top activity, when nothing covers it, restarts if it was stopped, then resumes.
        /// </summary>
        internal static void Settle()
        {
            if (Top is not Activity activity || activity.Resumed || Prompt != null || home)
            {
                return;
            }
            if (activity.Stopped)
            {
                activity.Stopped = false;
                activity.OnRestart();
                Settle();
                return;
            }
            activity.Resumed = true;
            activity.OnResume();
        }

        sealed class MainThread : SynchronizationContext
        {
            public override void Post(SendOrPostCallback work, object? state) => Device.Post(() => work(state));
        }
    }
}
