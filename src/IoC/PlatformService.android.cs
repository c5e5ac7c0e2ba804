/*
 * Static helpers over Android platform calls: reading a device identifier and this app's version,
 * checking other packages for version, presence and signing certificate, opening install and
 * uninstall screens, and killing the current process. Each call reads from the global application
 * context and keeps no state between calls. Null results become an empty string or false, several
 * lookups also catch exceptions, and the install and uninstall launchers swallow any failure, so
 * callers get no error signal.
 */
using System;
using Android.Provider;
using Android.Content;
using Android.Content.PM;
using System.Linq;
using AndroidX.Core.Content;
using Java.IO;
using Java.Security;

namespace Tajpset.IoC
{
    public static class PlatformService
    {
        [Obsolete]
        public static string SerialNumber()
        {
            // From API 28 the ANDROID_ID secure setting is returned in upper case; API 26–27 use
            // Build.GetSerial(), and older versions read Build.Serial. A null at any step gives an
            // empty string.
            if (OperatingSystem.IsAndroidVersionAtLeast(28))
            {
                return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId)?.ToUpper() ?? string.Empty;
            }
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                return Android.OS.Build.GetSerial() ?? string.Empty;
            }

            return Android.OS.Build.Serial ?? string.Empty;
        }

        public static string Version()
        {
            // Reads the versionName of this app's own package; a missing package manager, package
            // name or version gives an empty string.
            return Android.App.Application.Context.PackageManager?.GetPackageInfo(Android.App.Application.Context.PackageName ?? string.Empty, PackageInfoFlags.MetaData)?.VersionName ?? string.Empty;
        }

        public static void Shutdown()
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public static string GetInstalledVersion(string software)
        {
            var packages = Android.App.Application.Context.PackageManager;
            try
            {
                // Any exception from the lookup, such as an unknown package name, gives an empty
                // string, the same value as a package with no version name.
                return packages?.GetPackageInfo(software, PackageInfoFlags.MetaData)?.VersionName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool IsInstalled(string packageName)
        {
            try
            {
                // Presence is judged by whether a launch intent exists, so an installed package
                // with no launcher entry reports false.
                return (Android.App.Application.Context.PackageManager?.GetLaunchIntentForPackage(packageName) != null);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsSameSignature(string packageName, string sha1)
        {
            // A package that is not installed counts as a match and returns true before any
            // certificate is read.
            if (!IsInstalled(packageName))
            {
                return true;
            }

            try
            {
                Android.Content.PM.Signature sig = null;
                // Only the first signer is compared: the first APK-contents signer on API 29+, the
                // first legacy signature on 22–28. Below 22 neither branch runs, sig stays null
                // and the result is false.
                if (OperatingSystem.IsAndroidVersionAtLeast(29))
                {
                    var packageInfo = Android.App.Application.Context.PackageManager?.GetPackageInfo(packageName, PackageInfoFlags.SigningCertificates);
                    sig = packageInfo?.SigningInfo?.GetApkContentsSigners()?.FirstOrDefault();
                }
                else if(OperatingSystem.IsAndroidVersionAtLeast(22))
                {
                    var packageInfo = Android.App.Application.Context.PackageManager?.GetPackageInfo(packageName, PackageInfoFlags.Signatures);
                    sig = packageInfo?.Signatures?.FirstOrDefault();
                }

                if (sig == null || sig.ToByteArray() == null)
                {
                    return false;
                }

                // Both sides are compared as lowercase hex, so an uppercase expected digest still
                // matches; a null sha1 throws here and ends in the catch as false.
                return getSHA1(sig.ToByteArray()) == sha1.ToLower();
            }
            catch
            {
            }

            return false;

            string getSHA1(byte[] sig)
            {
                var md = MessageDigest.GetInstance("SHA1");
                md.Update(sig);
                return bytesToHex(md.Digest());
            }

            string bytesToHex(byte[] bytes)
            {
                // Each byte becomes two hex characters, high nibble first, so a 20-byte SHA-1
                // digest gives 40 characters. For 0xAB, v is 171: 171 >> 4 is 10, giving 'a', and
                // 171 & 0x0F is 11, giving 'b'.
                char[] hexArray = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
                char[] hexChars = new char[bytes.Length * 2];
                for (int j = 0; j < bytes.Length; j++)
                {
                    int v = bytes[j] & 0xFF;
                    hexChars[j * 2] = hexArray[v >> 4];
                    hexChars[(j * 2) + 1] = hexArray[(v & 0x0F)];
                }
                return new string(hexChars);
            }
        }

        public static void InstallApk(Android.App.Activity activity, string file, int requestCode)
        {
            try
            {
                // The authority is the package name plus ".fileprovider" and must match a
                // FileProvider declared for the app, or GetUriForFile throws and nothing is
                // launched; the read grant lets the installer open the content URI.
                var uri = FileProvider.GetUriForFile(activity, $"{activity.PackageName}.fileprovider", new Java.IO.File(file));

                var intent = new Intent(Intent.ActionView);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                intent.SetDataAndType(uri, "application/vnd.android.package-archive");
                activity.StartActivityForResult(intent, requestCode);

            }
            catch (System.Exception)
            {
            }
        }

        public static void UninstallApk(Android.App.Activity activity, string packageName, int requestCode)
        {
            try
            {
                var uri = Android.Net.Uri.Parse("package:" + packageName);
                Intent intentUninstall;
                // API 29+ uses ACTION_DELETE and earlier versions ACTION_UNINSTALL_PACKAGE; the
                // outcome returns to the activity under requestCode.
                if (OperatingSystem.IsAndroidVersionAtLeast(29))
                {
                    intentUninstall = new Intent(Intent.ActionDelete, uri);
                }
                else
                {
                    intentUninstall = new Intent(Intent.ActionUninstallPackage, uri);
                }

                activity.StartActivityForResult(intentUninstall, requestCode);
            }
            catch
            {
            }
        }
        public static void InstallSelf(Android.App.Activity activity, string file)
        {
            try
            {
                var uri = FileProvider.GetUriForFile(activity, $"{activity.PackageName}.fileprovider", new Java.IO.File(file));
                var intentInstall = new Intent(Intent.ActionView);
                // SetFlags replaces any existing flags with NewTask before the read grant is
                // added; unlike InstallApk, no result is requested.
                intentInstall.SetFlags(ActivityFlags.NewTask);
                intentInstall.AddFlags(ActivityFlags.GrantReadUriPermission);
                intentInstall.SetDataAndType(uri, "application/vnd.android.package-archive");
                activity.StartActivity(intentInstall);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same SHA-1 to lowercase hex conversion as the local helpers in IsSameSignature,
        /// available to the rest of the assembly.
        /// </summary>
        internal static string ComputeSha1(byte[] sig)
        {
            var md = MessageDigest.GetInstance("SHA1");
            md.Update(sig);
            return ToHex(md.Digest());
        }

        internal static string ToHex(byte[] bytes)
        {
            char[] hexArray = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
            char[] hexChars = new char[bytes.Length * 2];
            for (int j = 0; j < bytes.Length; j++)
            {
                int v = bytes[j] & 0xFF;
                hexChars[j * 2] = hexArray[v >> 4];
                hexChars[(j * 2) + 1] = hexArray[(v & 0x0F)];
            }
            return new string(hexChars);
        }
    }
}
