/*
 * Launcher activity that collects storage and runtime permissions before opening MainActivity.
 * CheckPermissions first sends the user to the all-files-access settings on API 30+, then requests
 * only the runtime permissions still denied; OnRestart repeats the check when the user comes back
 * from settings. OnRequestPermissionsResult either asks again, shows a dialog leading to the app's
 * settings, or moves on once everything is granted, finishing the splash activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Environment = Android.OS.Environment;

namespace Tajpset
{
    [Activity(Theme = "@style/SplashTheme", Icon = "@mipmap/appicon", RoundIcon = "@mipmap/appicon_round",
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation,
        MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    public class SplashActivity : Activity
    {
        /// <summary>
        /// Request code matched in OnRequestPermissionsResult to recognize replies to this
        /// activity's own request.
        /// </summary>
        private const int CODE_PERMISSION_RESULT = 6;

        /// <summary>
        /// Set once the settings dialog has been shown; nothing in this class clears it, so later
        /// denials return without another dialog.
        /// </summary>
        private bool _messageShow = false;

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            RequestedOrientation = this.Resources?.Configuration?.Orientation == Orientation.Landscape
                ? ScreenOrientation.SensorLandscape
                : ScreenOrientation.SensorPortrait;

            base.OnCreate(savedInstanceState);
            CheckPermissions();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnRestart()
        {
            CheckPermissions();
            base.OnRestart();
        }

        private void CheckPermissions()
        {
            // Without all-files access nothing else is checked; the settings screen for this
            // package opens and the check repeats from OnRestart.
            if (OperatingSystem.IsAndroidVersionAtLeast(30) && !Environment.IsExternalStorageManager)
            {
                var intentPermission = new Intent();
                intentPermission.SetAction(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);
                var uri = Android.Net.Uri.FromParts("package", PackageName, null);
                intentPermission.SetData(uri);

                StartActivity(intentPermission);
                return;
            }

            var permissions = new List<string>();
            permissions.Add("android.permission.INTERNET");
            permissions.Add("android.permission.ACCESS_NETWORK_STATE");
            permissions.Add("android.permission.CHANGE_NETWORK_STATE");
            permissions.Add("android.permission.BLUETOOTH");
            permissions.Add("android.permission.BLUETOOTH_ADMIN");
            permissions.Add("android.permission.READ_PHONE_STATE");
            permissions.Add("android.permission.ACCESS_WIFI_STATE");
            permissions.Add("android.permission.CHANGE_WIFI_STATE");
            // API 33+ asks for READ_MEDIA_IMAGES instead of READ_EXTERNAL_STORAGE, and
            // WRITE_EXTERNAL_STORAGE is requested only below API 29 (Q).
            var readPermission = OperatingSystem.IsAndroidVersionAtLeast(33)
                ? "android.permission.READ_MEDIA_IMAGES"
                : "android.permission.READ_EXTERNAL_STORAGE";
            permissions.Add(readPermission);

            if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
            {
                permissions.Add("android.permission.WRITE_EXTERNAL_STORAGE");
            }

            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                permissions.Add("android.permission.POST_NOTIFICATIONS");
            }

            // Only permissions currently denied are requested; when none are, MainActivity starts
            // and the splash finishes.
            var missingPermissions = permissions.Where(x => CheckSelfPermission(x) == Permission.Denied).ToArray();
            if (missingPermissions.Any())
            {
                RequestPermissions(missingPermissions, CODE_PERMISSION_RESULT);
            }
            else
            {
                StartActivity(typeof(MainActivity));
                Finish();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // An empty result means the request was interrupted, so nothing is decided.
            if (grantResults.Length == 0)
                return;

            if (requestCode == CODE_PERMISSION_RESULT)
            {
                if (grantResults.Any(x => x == Permission.Denied))
                {
                    var showMessage = false;
                    // A denied permission that needs no rationale is typically one the user has
                    // blocked from further prompts. One such permission is enough to show the
                    // settings dialog; otherwise the request is simply repeated.
                    foreach (var permission in permissions.Where((p, i) => grantResults[i] == Permission.Denied))
                    {
                        if (!ShouldShowRequestPermissionRationale(permission))
                        {
                            showMessage = true;
                            break;
                        }
                    }

                    if (showMessage)
                    {
                        if (_messageShow)
                            return;

                        _messageShow = true;
                        ShowMessage("エラー", "権限を許可してください。", "設定", () =>
                        {
                            var intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS", Android.Net.Uri.Parse("package:" + PackageName));
                            intent.AddFlags(ActivityFlags.NewTask);
                            StartActivity(intent);

                            // The settings screen opens in a new task and the process is then
                            // killed, so permissions are checked again on the next launch.
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                        });
                    }
                    else
                    {
                        CheckPermissions();
                    }
                }
                else
                {
                    StartActivity(typeof(MainActivity));
                    Finish();
                }
            }
        }

        private void ShowMessage(string title, string message, string positiveText, System.Action positiveAction)
        {
            // The dialog is posted to the main looper and cannot be cancelled, so its button is
            // the only way out.
            if (Looper.MainLooper != null)
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetCancelable(false);
                    builder.SetTitle(title);
                    builder.SetMessage(message);
                    builder.SetPositiveButton(positiveText, (s, e) =>
                    {
                        positiveAction?.Invoke();
                    });
                    builder.Create()?.Show();
                });
            }
        }
    }
}
