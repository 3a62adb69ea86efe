// Stand-in for the Android support libraries (Xamarin.Android.Support.v4, v7 AppCompat): fragments
// with their back stack, AppCompatActivity with its toolbar action bar, and NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }

        public virtual void OnAttach(Context context)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager { get; }

        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }
    }

    public sealed class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        readonly Stack<List<(ViewGroup Container, Fragment Fragment)>> backStack = new Stack<List<(ViewGroup, Fragment)>>();

        internal FragmentManager(Activity activity)
        {
            this.activity = activity;
        }

        public int BackStackEntryCount => backStack.Count;

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        /// <summary>
        /// Runs on the main thread after the caller's work, as Android's commits do.
        /// </summary>
        internal void Execute(List<(int ContainerId, Fragment Fragment, string Tag)> adds, bool addToBackStack)
        {
            DeviceHost.Post(() =>
            {
                var added = new List<(ViewGroup, Fragment)>();
                foreach (var (containerId, fragment, _) in adds)
                {
                    // A container id with no view gives a NullReferenceException at AddView here,
                    // where Android throws IllegalArgumentException naming the missing view.
                    var container = activity.FindViewById<ViewGroup>(containerId);
                    // Only OnAttach and OnCreateView run; Android's later lifecycle calls such as
                    // OnCreate, OnStart and OnResume never happen.
                    fragment.OnAttach(activity);
                    fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
                    if (fragment.View != null)
                        container.AddView(fragment.View);
                    added.Add((container, fragment));
                }
                if (addToBackStack)
                    backStack.Push(added);
            });
        }

        public void PopBackStack()
        {
            DeviceHost.Post(() =>
            {
                if (backStack.Count == 0)
                    return;
                // Views are removed without any lifecycle callback such as OnDestroyView, and each
                // fragment keeps its View.
                foreach (var (container, fragment) in backStack.Pop())
                    container.RemoveView(fragment.View);
            });
        }
    }

    public sealed class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<(int, Fragment, string)> adds = new List<(int, Fragment, string)>();
        bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public int[] Animations { get; private set; }

        /// <summary>
        /// The animations are only recorded; no view is animated.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            Animations = new[] { enter, exit, popEnter, popExit };
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            adds.Add((containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            manager.Execute(adds, addToBackStack);
            return addToBackStack ? manager.BackStackEntryCount : -1;
        }
    }

    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }

        public interface IExtender
        {
        }

        public class WearableExtender : Java.Lang.Object, IExtender
        {
            public Bitmap Background { get; private set; }

            public WearableExtender SetBackground(Bitmap background)
            {
                Background = background;
                return this;
            }
        }

        /// <summary>
        /// SetStyle, SetSound, SetWhen and Extend ignore their arguments, as the constructor
        /// ignores its context, so none of these reach the built notification.
        /// </summary>
        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context)
            {
            }

            public Builder SetStyle(Style style)
            {
                return this;
            }

            public Builder SetSound(Net.Uri sound)
            {
                return this;
            }

            public Builder SetWhen(long when)
            {
                return this;
            }

            public Builder Extend(IExtender extender)
            {
                return this;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            this.manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(int id, Notification notification)
        {
            manager.Notify(id, notification);
        }
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Android.Support.V7.Widget;

    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            SupportActionBar = new ActionBar(toolbar);
        }
    }

    public sealed class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        internal Toolbar Toolbar { get; }
        public bool HomeAsUp { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            HomeAsUp = showHomeAsUp;
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}
