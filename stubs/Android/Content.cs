// Stand-in of the Android platform for running the app off-device: contexts, intents, packages,
// resources and assets (Android.Content, Android.Net, Android.Provider), over the device in Device.cs.
using _Microsoft.Android.Resource.Designer;
using Android.Content.PM;
using Android.Content.Res;
using Android.StandIn;

namespace Android.Content
{
    public class Context
    {
        public ContentResolver? ContentResolver { get; } = new();
        public PackageManager? PackageManager { get; } = new();
        public AssetManager? Assets { get; } = new();
        public Resources? Resources { get; } = new();
        public string? PackageName => Device.Package;

        /// <summary>
        /// The type argument is ignored; Android appends it as a subfolder of the files folder.
        /// </summary>
        public Java.IO.File? GetExternalFilesDir(string? type) => new($"/storage/emulated/0/Android/data/{PackageName}/files");

        public string GetString(int resId) => Device.String(Device.Name(typeof(ResourceConstant.String), resId));

        public Permission CheckSelfPermission(string permission) =>
            Device.Granted(permission) ? Permission.Granted : Permission.Denied;

        public void StartActivity(Type type) => Device.Start(type);

        public void StartActivity(Intent intent) => Device.Open(intent, -1);
    }

    public class ContentResolver { }

    public class DialogClickEventArgs : EventArgs { }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, NewTask = 0x10000000 }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDelete = "android.intent.action.DELETE";
        public const string ActionUninstallPackage = "android.intent.action.UNINSTALL_PACKAGE";

        public Intent() { }

        public Intent(string? action, Android.Net.Uri? uri = null) => (Action, Data) = (action, uri);

        public string? Action { get; private set; }
        public Android.Net.Uri? Data { get; private set; }
        public string? Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public void SetAction(string? action) => Action = action;

        public void SetData(Android.Net.Uri? data) => Data = data;

        public void SetDataAndType(Android.Net.Uri? data, string? type) => (Data, Type) = (data, type);

        public void SetFlags(ActivityFlags flags) => Flags = flags;

        public void AddFlags(ActivityFlags flags) => Flags |= flags;
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { SingleTask = 2 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80 }

    public enum ScreenOrientation { SensorLandscape = 6, SensorPortrait = 7 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { Signatures = 0x40, MetaData = 0x80, SigningCertificates = 0x8000000 }

    public class PackageManager
    {
        /// <summary>
        /// Signatures and SigningInfo (from API 28) are filled only when their flag asks for them.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (!Device.Packages.TryGetValue(packageName, out var package))
            {
                throw new NameNotFoundException(packageName);
            }
            var signers = package.Signer is null ? Array.Empty<Signature>() : new[] { new Signature(package.Signer) };
            return new PackageInfo
            {
                VersionName = package.Version,
                Signatures = flags.HasFlag(PackageInfoFlags.Signatures) ? signers : null,
                SigningInfo = flags.HasFlag(PackageInfoFlags.SigningCertificates) && Device.Api >= 28 ? new SigningInfo(signers) : null
            };
        }

        public Intent? GetLaunchIntentForPackage(string packageName) =>
            Device.Packages.TryGetValue(packageName, out var package) && package.Launcher ? new Intent("android.intent.action.MAIN") : null;

        public class NameNotFoundException(string name) : Exception(name) { }
    }

    public class PackageInfo
    {
        public string? VersionName { get; init; }
        public Signature[]? Signatures { get; init; }
        public SigningInfo? SigningInfo { get; init; }
    }

    public class Signature(byte[] signature)
    {
        public byte[]? ToByteArray() => signature;
    }

    public class SigningInfo(Signature[] signers)
    {
        public Signature[]? GetApkContentsSigners() => signers;
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1, Landscape = 2 }

    /// <summary>The device stands upright.</summary>
    public class Configuration
    {
        public Orientation Orientation => Orientation.Portrait;
    }

    public class Resources
    {
        public Configuration? Configuration { get; } = new();

        public class NotFoundException(string name) : Exception(name) { }
    }

    /// <summary>The app's assets, read from the folder the app was installed with.</summary>
    public class AssetManager
    {
        public string[]? List(string path)
        {
            var folder = Path.Combine(Device.Assets, path);
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder).Select(e => Path.GetFileName(e)).Order().ToArray() : Array.Empty<string>();
        }

        public Stream Open(string fileName)
        {
            var file = Path.Combine(Device.Assets, fileName);
            return File.Exists(file) ? File.OpenRead(file) : throw new Java.IO.FileNotFoundException(fileName);
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;

        Uri(string uri) => this.uri = uri;

        public static Uri Parse(string uriString) => new(uriString);

        /// <summary>
        /// The parts are joined as given; Android's Uri.fromParts encodes the scheme-specific part
        /// and the fragment.
        /// </summary>
        public static Uri FromParts(string? scheme, string? ssp, string? fragment) =>
            new($"{scheme}:{ssp}{(fragment is null ? "" : "#" + fragment)}");

        public override string ToString() => uri;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string? GetString(Android.Content.ContentResolver? resolver, string? name) =>
                name == AndroidId ? Device.AndroidId : null;
        }
    }
}
