// Stand-in of the Android platform for running the app off-device: views and the layout inflater
// (Android.Views, Android.Widget), which builds views from the app's Resources/layout files.
using System.Xml.Linq;
using _Microsoft.Android.Resource.Designer;
using Android.StandIn;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Android also has Gone; here android:visibility="gone" makes Enum.Parse throw.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4 }

    public class View
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }

        public event EventHandler? Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public T? FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View? Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new();

        public int ChildCount => children.Count;

        /// <summary>
        /// An index out of range throws here, where Android returns null.
        /// </summary>
        public View? GetChildAt(int index) => children[index];

        public void AddView(View? child) => children.Add(child!);

        internal override View? Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class Window
    {
        public View? DecorView { get; internal set; }
    }

    /// <summary>
    /// Button, TextView and ProgressBar become those views, any other element a plain container;
    /// android:id, android:text (literal or @string/) and android:visibility are read.
    /// </summary>
    public class LayoutInflater
    {
        /// <summary>
        /// The root argument is ignored and the built view is returned, while Android attaches the
        /// result to a non-null root and returns the root.
        /// </summary>
        public View? Inflate(int resource, ViewGroup? root) =>
            Build(Device.Xml("layout", Device.Name(typeof(ResourceConstant.Layout), resource)));

        static View Build(XElement element)
        {
            View view = element.Name.LocalName switch
            {
                "Button" => new Button(),
                "TextView" => new TextView(),
                "ProgressBar" => new ProgressBar(),
                _ => new ViewGroup()
            };
            if ((string?)element.Attribute(Device.A + "id") is { } id)
            {
                view.Id = Device.Id(typeof(ResourceConstant.Id), id[(id.IndexOf('/') + 1)..]);
            }
            if (view is TextView textView && (string?)element.Attribute(Device.A + "text") is { } text)
            {
                textView.Text = text.StartsWith("@string/") ? Device.String(text["@string/".Length..]) : text;
            }
            if ((string?)element.Attribute(Device.A + "visibility") is { } visibility)
            {
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            }
            foreach (var child in element.Elements())
            {
                (view as ViewGroup)?.AddView(Build(child));
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Views.View
    {
        public string? Text { get; set; }
    }

    public class Button : TextView { }

    public class ProgressBar : Views.View { }
}
