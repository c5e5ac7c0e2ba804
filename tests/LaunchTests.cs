using Android.StandIn;
using Android.Views;
using Android.Widget;
using Tajpset.Host;
using Xunit;

// The stand-in device and MessagingCenter hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tajpset.Tests
{
    public class LaunchTests
    {
        /// <summary>
        /// These two are the whole prompt at API 29 and 30, as the tests below expect.
        /// </summary>
        const string Phone = "android.permission.READ_PHONE_STATE", Read = "android.permission.READ_EXTERNAL_STORAGE";

        /// <summary>
        /// Setting the flag alone changes nothing on screen; Back leaves the settings screen, the
        /// app comes back to the front and checks again, and only then is the permission prompt
        /// shown.
        /// </summary>
        static void GrantAllFilesAccess()
        {
            Device.AllFilesAccess = true;
            Device.Back();
        }

        /// <summary>A fresh device on which the user allows everything.</summary>
        internal static MainActivity OpenMain(string assets = null)
        {
            // API 34 is at or above 30, so the all-files settings screen opens first and has to be
            // granted before any prompt appears; assets is passed on as given and is null by
            // default.
            Program.Start(34, assets);
            GrantAllFilesAccess();
            Device.Answer(Answer.Allow);
            // Screens[^1] is the top screen, and IsType fails the test unless it is the main
            // activity.
            return Assert.IsType<MainActivity>(Device.Screens[^1]);
        }

        [Fact]
        public void AllowingEverything_OpensTheMainScreen()
        {
            var main = OpenMain();
            Assert.Equal("Tajpset", main.SupportActionBar.Title);
            // From API 28 the number shown is the Android ID in upper case; ServiceTests checks
            // the same rule.
            Assert.Equal("識別番号：" + Device.AndroidId.ToUpperInvariant(), main.FindViewById<TextView>(Resource.Id.textSerialNumber).Text);
            Assert.Equal("(1.0)", main.FindViewById<TextView>(Resource.Id.textVersion).Text);

            // The splash screen is gone, so back leaves the app.
            Device.Back();
            Assert.Empty(Device.Screens);
        }

        [Fact]
        public void WithoutAllFilesAccess_ItsSettingsScreenOpens_AndThePermissionsAreAskedOnReturn()
        {
            Program.Start(30);
            // At API 30 the settings screen is on top and no prompt has been shown yet.
            var screen = Assert.IsType<SystemScreen>(Device.Screens[^1]);
            Assert.Equal("android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION", screen.Intent.Action);
            Assert.Equal("package:com.tajpset.app", screen.Intent.Data.ToString());
            Assert.Null(Device.Prompt);

            GrantAllFilesAccess();
            Assert.Equal(new[] { Phone, Read }, Device.Prompt);
        }

        [Theory]
        [InlineData(28, "READ_PHONE_STATE READ_EXTERNAL_STORAGE WRITE_EXTERNAL_STORAGE")]
        [InlineData(33, "READ_PHONE_STATE READ_MEDIA_IMAGES POST_NOTIFICATIONS")]
        public void TheRuntimePermissionsAskedDependOnTheApiLevel(int api, string permissions)
        {
            Program.Start(api);
            // Below 30 the prompt appears at once. At 33 the media permission and
            // POST_NOTIFICATIONS take the place of the two storage permissions asked at 28.
            if (api >= 30)
            {
                GrantAllFilesAccess();
            }
            Assert.Equal(permissions.Split(' ').Select(p => "android.permission." + p), Device.Prompt);
        }

        [Fact]
        public void DeniedPermissions_AreAskedAgain()
        {
            Program.Start(29);
            Device.Answer(Answer.Deny);
            Assert.Equal(new[] { Phone, Read }, Device.Prompt);

            // Answers go to the prompted permissions in order, so Phone is allowed and Read
            // denied; only Read is asked again, and a plain denial opens no dialog.
            Device.Answer(Answer.Allow, Answer.Deny);
            Assert.Equal(new[] { Read }, Device.Prompt);
            Assert.Empty(Device.Dialogs);
        }

        [Fact]
        public void DenyingForGood_ShowsTheSettingsDialogOnce()
        {
            Program.Start(29);
            Device.Answer(Answer.Allow, Answer.Never);
            // On return the check runs again and its request is denied without a prompt.
            Device.Pause();
            Device.Resume();

            // Single makes the test fail if the pause and resume had opened a second dialog; the
            // children are the title, message and button texts in that order.
            var window = (ViewGroup)Assert.Single(Device.Dialogs).Window.DecorView;
            Assert.Equal(new[] { "エラー", "権限を許可してください。", "設定" },
                Enumerable.Range(0, window.ChildCount).Select(i => ((TextView)window.GetChildAt(i)).Text));
            Assert.Null(Device.Prompt);
        }

        [Fact]
        public void WithEverythingGranted_ALaunchOpensTheMainScreenAtOnce()
        {
            Program.Start(29);
            Device.Answer(Answer.Allow);
            // The relaunch goes straight to the main screen because nothing is left to ask.
            Device.Start(typeof(SplashActivity));

            Assert.Null(Device.Prompt);
            Assert.IsType<MainActivity>(Device.Screens[^1]);
        }
    }
}
