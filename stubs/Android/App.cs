// Stand-in of the Android platform for running the app off-device: activities and dialogs
// (Android.App), as the device in Device.cs runs them.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string? Theme { get; set; }
        public string? Icon { get; set; }
        public string? RoundIcon { get; set; }
        public string? Logo { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        internal bool Resumed, Stopped;

        public ScreenOrientation RequestedOrientation { get; set; }
        public Window Window { get; } = new();
        public LayoutInflater LayoutInflater { get; } = new();

        protected internal virtual void OnCreate(Bundle? savedInstanceState) { }
        protected internal virtual void OnRestart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }

        public void SetContentView(int layoutResID) => Window.DecorView = LayoutInflater.Inflate(layoutResID, null);

        public T? FindViewById<T>(int id) where T : View => Window.DecorView?.FindViewById<T>(id);

        public void RequestPermissions(string[] permissions, int requestCode) => Device.Request(this, permissions, requestCode);

        public bool ShouldShowRequestPermissionRationale(string permission) => Device.Rationale(permission);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Open(intent, requestCode);

        public void Finish()
        {
            // Removes the activity without calling OnPause, unlike Android, which pauses, stops
            // and destroys a finishing activity.
            Device.Screens.Remove(this);
            Device.Settle();
        }
    }

    public class Dialog
    {
        public Dialog(Context context) { }

        public Window Window { get; } = new();

        public T? FindViewById<T>(int id) where T : View => Window.DecorView?.FindViewById<T>(id);

        /// <summary>
        /// No touch reaches the device's dialogs from outside, so there is nothing to cancel.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }

        public void Show() => Device.Dialogs.Add(this);

        public void Dismiss() => Device.Dialogs.Remove(this);
    }

    /// <summary>
    /// Its window shows the title, the message, the view and the positive button, from top to bottom.
    /// </summary>
    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }

        public class Builder(Context? context)
        {
            string? title, message, positiveText;
            EventHandler<DialogClickEventArgs>? positive;
            View? view;

            /// <summary>The device has no back key that could cancel a dialog.</summary>
            public void SetCancelable(bool cancelable) { }

            public void SetTitle(string? title) => this.title = title;

            public void SetMessage(string? message) => this.message = message;

            public void SetView(View? view) => this.view = view;

            public void SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) =>
                (positiveText, positive) = (text, handler);

            /// <summary>
            /// Lays out only title, message, view and positive button; Android's builder also
            /// offers negative and neutral buttons.
            /// </summary>
            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context!);
                var window = new ViewGroup();
                foreach (var text in new[] { title, message }.OfType<string>())
                {
                    window.AddView(new TextView { Text = text });
                }
                if (view != null)
                {
                    window.AddView(view);
                }
                if (positiveText != null)
                {
                    var button = new Button { Text = positiveText };
                    button.Click += (s, e) =>
                    {
                        positive?.Invoke(dialog, new DialogClickEventArgs());
                        dialog.Dismiss();
                    };
                    window.AddView(button);
                }
                dialog.Window.DecorView = window;
                return dialog;
            }
        }
    }
}
