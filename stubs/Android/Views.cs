// Stand-in for Mono.Android's Android.Views and Android.Widget: the view tree, built by
// LayoutInflater from the app's layout files, and toasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
        }

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int MinimumHeight { get; private set; }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        public T FindViewById<T>(int id) where T : View
        {
            // Views with no android:id keep Id 0, so a lookup of 0 finds the first of them, where
            // Android's views start at NO_ID (-1) and a lookup of NO_ID gives null; a view of
            // another type with the id is passed over instead of failing the cast.
            return Descendants().OfType<T>().FirstOrDefault(v => v.Id == id);
        }

        /// <summary>
        /// This view and the views inside it, depth first.
        /// </summary>
        internal IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup group)
            {
                foreach (var view in group.Children.ToList().SelectMany(c => c.Descendants()))
                    yield return view;
            }
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            Children.Add(child);
        }

        public void RemoveView(View view)
        {
            Children.Remove(view);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }

    public sealed class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        /// <summary>
        /// Builds the views of Resources/layout/NAME.xml, NAME being the layout's field in the
        /// app's Resource.Layout.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = DeviceHost.ResourceName("Layout", resource);
            var view = Create(XDocument.Load(DeviceHost.AppFile("Resources", "layout", name + ".xml")).Root);
            // Android adds the view only when root is not null and then returns root; here a null
            // root with attachToRoot throws, and the inflated view is returned either way.
            if (attachToRoot)
                root.AddView(view);
            return view;
        }

        View Create(XElement element)
        {
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = DeviceHost.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            var visibility = (string)element.Attribute(AndroidNs + "visibility");
            if (visibility != null)
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            if (view is Widget.TextView text)
                text.Text = (string)element.Attribute(AndroidNs + "text");
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        /// <summary>
        /// A plain tag names a class of android.widget, android.webkit or android.view; a dotted one
        /// its Java class, whose binding is the package in Pascal case.
        /// </summary>
        static Type ViewType(string tag)
        {
            var assembly = typeof(View).Assembly;
            if (!tag.Contains('.'))
                return new[] { "Android.Widget.", "Android.Webkit.", "Android.Views." }.Select(ns => assembly.GetType(ns + tag)).First(t => t != null);
            var parts = tag.Split('.');
            var package = parts.Take(parts.Length - 1).Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1));
            return assembly.GetType(string.Join(".", package) + "." + parts[^1], true);
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000)
    }

    public sealed class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; private set; }
        public Color NavigationBarColor { get; private set; }

        public void SetBackgroundDrawable(Java.Lang.Object drawable)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public void SetNavigationBarColor(Color color)
        {
            NavigationBarColor = color;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId)
        {
            ItemId = itemId;
        }

        public int ItemId { get; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public sealed class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // Duration and context are ignored.
            return new Toast(text);
        }

        public void Show()
        {
            DeviceHost.Print("toast: " + text);
        }
    }
}
