using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.StandIn;
using Tajpset.Host;
using Tajpset.IoC;
using Xunit;

namespace Tajpset.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Apk contains a space, which shows up as %20 in the content URI expected below;
        /// /tmp/new.apk lies outside the storage the provider serves.
        /// </summary>
        const string Tool = "com.example.tool", Missing = "com.example.missing", Apk = "/storage/emulated/0/Download/new app.apk";
        /// <summary>
        /// IsSameSignature is checked against the SHA-1 of these bytes.
        /// </summary>
        static readonly byte[] Signer = { 1, 2, 3 };

        static Activity Splash(int api)
        {
            Program.Start(api);
            // PackageQueries shows that a package installed with false here is not reported as
            // installed, though its version is still found.
            Device.InstallPackage(Tool, "2.1", Signer, true);
            // Program.Start at 34 leaves the splash screen at the bottom and the all-files
            // settings screen above it.
            return (Activity)Device.Screens[0];
        }

        static string Opened(int requestCode, ActivityFlags flags)
        {
            var screen = Assert.IsType<SystemScreen>(Device.Screens[^1]);
            // Comparing a tuple makes a single assertion cover both the request code and the
            // flags.
            Assert.Equal((requestCode, flags), (screen.RequestCode, screen.Intent.Flags));
            // A null type interpolates as empty, which leaves the trailing space that the
            // uninstall test expects.
            return $"{screen.Intent.Action} {screen.Intent.Data} {screen.Intent.Type}";
        }

        [Theory]
        [InlineData(28, true)]
        [InlineData(26, false)]
        [InlineData(25, false)]
        public void SerialNumber_IsTheAndroidIdFrom28_ElseTheSerial(int api, bool androidId)
        {
            Splash(api);
            // API 28 gives the upper-cased Android ID; 26 and 25 give the serial.
            Assert.Equal(androidId ? Device.AndroidId.ToUpperInvariant() : Device.Serial, PlatformService.SerialNumber());
        }

        [Fact]
        public void PackageQueries_AnswerFromTheInstalledPackages()
        {
            Splash(34);
            Device.InstallPackage("com.example.service", "3.0", Signer, false);

            // A package that is not installed gives an empty string, not null.
            Assert.Equal(("2.1", ""), (PlatformService.GetInstalledVersion(Tool), PlatformService.GetInstalledVersion(Missing)));
            Assert.Equal((true, false, false),
                (PlatformService.IsInstalled(Tool), PlatformService.IsInstalled("com.example.service"), PlatformService.IsInstalled(Missing)));
        }

        [Theory]
        [InlineData(29)]
        [InlineData(28)]
        public void IsSameSignature_ComparesTheFirstSignersSha1(int api)
        {
            Splash(api);
            // The expected hash is given as upper-case hex, the form Convert.ToHexString produces.
            Assert.True(PlatformService.IsSameSignature(Tool, Convert.ToHexString(SHA1.HashData(Signer))));
            Assert.False(PlatformService.IsSameSignature(Tool, Convert.ToHexString(SHA1.HashData(new byte[] { 4 }))));
            // A package that is not installed, paired with an empty hash, still counts as a match.
            Assert.True(PlatformService.IsSameSignature(Missing, ""));
        }

        [Fact]
        public void Installing_OpensTheInstaller_OnlyForAFileUnderTheProvidersRoot()
        {
            var activity = Splash(34);
            const string opened = "android.intent.action.VIEW content://com.tajpset.app.fileprovider/external/Download/new%20app.apk application/vnd.android.package-archive";

            // InstallApk keeps the caller's request code and grants only read access; InstallSelf
            // uses -1 and adds NewTask.
            PlatformService.InstallApk(activity, Apk, 7);
            Assert.Equal(opened, Opened(7, ActivityFlags.GrantReadUriPermission));
            PlatformService.InstallSelf(activity, Apk);
            Assert.Equal(opened, Opened(-1, ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission));

            PlatformService.InstallApk(activity, "/tmp/new.apk", 7);
            PlatformService.InstallSelf(activity, "/tmp/new.apk");
            // Two screens after the start plus the two installers make 4, so neither call for /tmp
            // opened a screen.
            Assert.Equal(4, Device.Screens.Count);
        }

        [Theory]
        [InlineData(29, "android.intent.action.DELETE")]
        [InlineData(28, "android.intent.action.UNINSTALL_PACKAGE")]
        public void UninstallApk_OpensTheUninstaller(int api, string action)
        {
            // No flags are set, and the intent has no type.
            PlatformService.UninstallApk(Splash(api), Tool, 8);
            Assert.Equal($"{action} package:{Tool} ", Opened(8, 0));
        }

        [Fact]
        public void StorageService_CreatesAndDeletes_AndDoesNothingWhenThereIsNothingToDo()
        {
            Splash(34);
            Assert.Equal("/storage/emulated/0/Android/data/com.tajpset.app/files", StorageService.GetPersonalStoragePath());

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var file = Path.Combine(folder, "file");
            StorageService.CreateFolder(folder);
            // Each second call, on a folder that exists or a file or folder that is gone, must not
            // throw.
            StorageService.CreateFolder(folder);
            File.WriteAllText(file, "");
            StorageService.DeleteFile(file);
            StorageService.DeleteFile(file);
            Assert.False(File.Exists(file));

            File.WriteAllText(file, "");
            // DeleteFolder removes a folder that still holds a file.
            StorageService.DeleteFolder(folder);
            StorageService.DeleteFolder(folder);
            Assert.False(Directory.Exists(folder));
        }
    }
}
