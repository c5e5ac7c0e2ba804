// Stand-in of the Android platform for running the app off-device: the AndroidX parts the app uses
// (AppCompat activity and action bar, dialog fragments, FileProvider).
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>
        /// Always an action bar here; AppCompat gives null when the theme has none.
        /// </summary>
        public ActionBar? SupportActionBar { get; } = new();
    }

    public class ActionBar
    {
        public string? Title { get; set; }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        public FragmentActivity() => SupportFragmentManager = new(this);

        public FragmentManager SupportFragmentManager { get; }
    }

    public class FragmentManager(FragmentActivity activity)
    {
        internal readonly Dictionary<string, Fragment> Added = new();

        internal FragmentActivity Activity => activity;

        public Fragment? FindFragmentByTag(string? tag) => Added.GetValueOrDefault(tag ?? "");
    }

    public class Fragment
    {
        public Bundle? Arguments { get; set; }
        public FragmentActivity? Activity { get; internal set; }
    }

    /// <summary>
    /// ShowNow adds the fragment and shows the dialog it creates; Dismiss closes it and removes the
    /// fragment.
    /// </summary>
    public class DialogFragment : Fragment
    {
        FragmentManager? manager;
        string tag = "";

        public Dialog? Dialog { get; private set; }

        /// <summary>
        /// Stored only; in AndroidX it decides whether back or an outside touch can cancel the
        /// dialog.
        /// </summary>
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle? savedInstanceState) => new(Activity!);

        public void ShowNow(FragmentManager manager, string? tag)
        {
            (this.manager, this.tag, Activity) = (manager, tag ?? "", manager.Activity);
            manager.Added[this.tag] = this;
            Dialog = OnCreateDialog(null);
            Dialog.Show();
        }

        public void Dismiss()
        {
            Dialog?.Dismiss();
            manager?.Added.Remove(tag);
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Maps a file under an external-path root of the provider's paths resource to
    /// content://authority/root-name/relative-path.
    /// </summary>
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != Device.Authority)
            {
                throw new ArgumentException("Unknown authority " + authority);
            }
            var path = file.AbsolutePath;
            // Only external-path roots under /storage/emulated/0 are read; AndroidX also maps
            // files-path, cache-path and other root kinds.
            foreach (var root in Device.Xml("xml", Device.ProviderPaths).Elements("external-path"))
            {
                var folder = Path.GetFullPath(Path.Combine("/storage/emulated/0", (string?)root.Attribute("path") ?? "")).TrimEnd('/') + "/";
                if (path.StartsWith(folder))
                {
                    var segments = new[] { (string)root.Attribute("name")! }.Concat(path[folder.Length..].Split('/'));
                    return Android.Net.Uri.Parse($"content://{authority}/{string.Join('/', segments.Select(Uri.EscapeDataString))}");
                }
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
