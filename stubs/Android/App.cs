// Stand-in for Mono.Android's Android.App: activities, services, pending intents, alarms and
// notifications, run by DeviceHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public string Title { get; set; }
        internal View ContentView { get; private set; }

        public void SetContentView(int layoutResID)
        {
            ContentView = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return ContentView?.FindViewById<T>(id);
        }

        public void RunOnUiThread(Action action)
        {
            DeviceHost.RunOnUiThread(action);
        }

        /// <summary>
        /// Every permission is reported as denied, whatever has been asked for before, unlike
        /// Android, which gives Granted once the user has allowed it.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            return Permission.Denied;
        }

        /// <summary>
        /// This is always false, while Android gives true after the user has denied the permission
        /// once.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            return false;
        }

        /// <summary>
        /// The request is only printed: no dialog appears and no result ever comes back to the
        /// activity, unlike Android, which reports the user's answer with the request code.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            DeviceHost.Print("permissions asked: " + string.Join(", ", permissions));
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        internal void PerformCreate()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }

        internal void PerformStop()
        {
            OnPause();
            OnStop();
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000
    }

    /// <summary>
    /// As on Android, asking again for a pending intent equal to one not yet cancelled (extras
    /// aside) gives that one, with its old extras unless UpdateCurrent or CancelCurrent is set.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> live = new List<PendingIntent>();
        readonly bool broadcast;
        readonly int requestCode;
        readonly bool oneShot;
        bool cancelled;

        PendingIntent(Intent intent, bool broadcast, int requestCode, PendingIntentFlags flags)
        {
            Intent = intent;
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            oneShot = flags.HasFlag(PendingIntentFlags.OneShot);
        }

        internal Intent Intent { get; private set; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(new PendingIntent(intent, false, requestCode, flags), flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(new PendingIntent(intent, true, requestCode, flags), flags);
        }

        static PendingIntent Get(PendingIntent asked, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.FirstOrDefault(p => p.Equals(asked));
                if (existing != null && !flags.HasFlag(PendingIntentFlags.CancelCurrent))
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                        existing.Intent = asked.Intent;
                    return existing;
                }
                existing?.Cancel();
                live.Add(asked);
                return asked;
            }
        }

        void Cancel()
        {
            cancelled = true;
            live.Remove(this);
        }

        /// <summary>
        /// A cancelled pending intent does nothing; a one-shot one is cancelled once sent.
        /// </summary>
        public void Send()
        {
            lock (live)
            {
                if (cancelled)
                    return;
                if (oneShot)
                    Cancel();
            }
            if (broadcast)
                DeviceHost.SendBroadcast(Intent);
            else
                DeviceHost.StartActivity(Intent);
        }

        /// <summary>
        /// Two pending intents match here on the component and action of their intents, the kind
        /// (activity or broadcast), the request code and the one-shot flag; the intents' data, type
        /// and package are not compared, though Android's Intent.filterEquals does compare them.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && other.broadcast == broadcast && other.requestCode == requestCode && other.oneShot == oneShot
                && other.Intent.Component == Intent.Component && other.Intent.Action == Intent.Action;
        }

        public override int GetHashCode()
        {
            return requestCode;
        }
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    public sealed class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// The alarm type is ignored: every alarm fires when DeviceHost's clock reaches
        /// triggerAtMillis. On Android, an ElapsedRealtime alarm that falls due while the device
        /// sleeps waits until it wakes.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            DeviceHost.SetAlarm(triggerAtMillis, operation);
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal PendingIntent ContentIntent { get; set; }
        internal bool AutoCancel { get; set; }

        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context)
            {
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                return this;
            }

            public Builder SetDefaults(NotificationDefaults defaults)
            {
                return this;
            }
        }
    }

    /// <summary>
    /// What Notification.Builder and NotificationCompat.Builder share: the parts a notification
    /// shows and what tapping it does. Icons, sound and styles are not shown by this device.
    /// </summary>
    public abstract class NotificationBuilder<TBuilder> : Java.Lang.Object where TBuilder : NotificationBuilder<TBuilder>
    {
        readonly Notification notification = new Notification();

        public TBuilder SetSmallIcon(int icon)
        {
            return (TBuilder)this;
        }

        public TBuilder SetContentTitle(string title)
        {
            notification.Title = title;
            return (TBuilder)this;
        }

        public TBuilder SetContentText(string text)
        {
            notification.Text = text;
            return (TBuilder)this;
        }

        public TBuilder SetContentIntent(PendingIntent intent)
        {
            notification.ContentIntent = intent;
            return (TBuilder)this;
        }

        public TBuilder SetAutoCancel(bool autoCancel)
        {
            notification.AutoCancel = autoCancel;
            return (TBuilder)this;
        }

        public Notification Build()
        {
            return notification;
        }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            DeviceHost.Notify(id, notification);
        }
    }
}
