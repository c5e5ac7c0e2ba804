/*
 * Shows the main screen with the device identifier and app version. A button press copies bundled
 * asset folders to fixed external-storage paths in the background while a progress dialog reports
 * the state. Dialog changes go through MessagingCenter, and the pause flag kept by OnPause and
 * OnResume tells it whether to draw now or wait until the activity is visible again.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Tajpset.IoC;

namespace Tajpset
{
    [Activity(
        LaunchMode = LaunchMode.SingleTask,
        Theme = "@style/MainTheme",
        Logo = "@drawable/ic_launcher")]
    public class MainActivity : AppCompatActivity
    {
        private bool _isPause;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Locks rotation to the sensor variant of the orientation the activity starts in, so
            // it can flip 180 degrees but not switch between portrait and landscape.
            RequestedOrientation = this.Resources?.Configuration?.Orientation == Android.Content.Res.Orientation.Landscape
                ? ScreenOrientation.SensorLandscape
                : ScreenOrientation.SensorPortrait;

            SetContentView(Resource.Layout.activity_main);

            var actionBar = SupportActionBar;
            if (actionBar != null)
            {
                var title = GetString(Resource.String.app_name);
                if (title != null)
                {
                    actionBar.Title = title;
                }
            }

            InitView();
        }

        private void InitView()
        {
            var button = FindViewById<Button>(Resource.Id.button);
            if (button != null)
            {
                button.Click += OnClickUpdate;
            }

            // 識別番号
            var serialNumberView = FindViewById<TextView>(Resource.Id.textSerialNumber);
            if (serialNumberView != null)
            {
                serialNumberView.Text = "識別番号：" + PlatformService.SerialNumber();
            }

            // バージョン
            var versionView = FindViewById<TextView>(Resource.Id.textVersion);
            if (versionView != null)
            {
                versionView.Text = "(" + PlatformService.Version() + ")";
            }
        }

        private async void OnClickUpdate(object sender, System.EventArgs e)
        {
            var ok = false;
            try
            {
                // Message 1 shows the updating text with the spinner.
                MessagingCenter.Send(this.SupportFragmentManager, 1, _isPause);

                await Task.Run(() =>
                {
                    var result = true;

                    // &= evaluates both copies even when the first fails, and ok is true only if
                    // both succeed.
                    result &= StorageService.CopyAssets("System", @"/storage/emulated/0/Trimble Data/System Files");
                    result &= StorageService.CopyAssets("Sounds", @"/storage/emulated/0/Trimble Data/Languages/Japanese/Sounds");

                    ok = result;

                    // Holds the progress state for two seconds so it stays visible even when
                    // copying is quick.
                    Task.Delay(2000).Wait();
                });
            }
            finally
            {
                // Runs even if the copy throws; ok then stays false and message 4 (failure) is
                // shown, held two seconds, then -1 dismisses the dialog.
                if (ok)
                {
                    MessagingCenter.Send(this.SupportFragmentManager, 3, _isPause);
                }
                else
                {
                    MessagingCenter.Send(this.SupportFragmentManager, 4, _isPause);
                }
                await Task.Run(() => { Task.Delay(2000).Wait(); });

                MessagingCenter.Send(this.SupportFragmentManager, -1, _isPause);
            }
        }

        protected override void OnPause()
        {
            // While paused, Send only records the message id; OnResume applies the latest one.
            _isPause = true;
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();

            MessagingCenter.Update(this.SupportFragmentManager);
            _isPause = false;
        }

    }
}
