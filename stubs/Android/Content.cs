// Stand-in for Mono.Android's Android.Content (contexts, intents, receivers, preferences) with
// Android.Content.PM and Android.Content.Res.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            { AlarmService, new AlarmManager() },
            { NotificationService, new NotificationManager() }
        };

        public AssetManager Assets { get; } = new AssetManager();
        public Resources Resources { get; } = new Resources();
        public PackageManager PackageManager { get; } = new PackageManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public string PackageName => DeviceHost.PackageName;
        public Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// Only "alarm" and "notification" give a service here, and any other name gives null,
        /// where Android returns a manager for many more names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            return services.TryGetValue(name, out var service) ? service : null;
        }

        public void StartActivity(Intent intent)
        {
            DeviceHost.StartActivity(intent);
        }
    }

    public sealed class ContentResolver : Java.Lang.Object
    {
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionEdit = "android.intent.action.EDIT";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        readonly Bundle extras = new Bundle();

        public Intent(string action, Android.Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public System.Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras => extras.Count > 0 ? extras : null;

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, Java.Lang.ICharSequence value) => Put(name, value);
        public Intent PutExtra(string name, Intent value) => Put(name, value);

        Intent Put(string name, object value)
        {
            extras.Put(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.Get(name) as string;
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras.Get(name) is bool value ? value : defaultValue;
        }

        public override string ToString()
        {
            var parts = new[]
            {
                Action == null ? null : "action=" + Action,
                Data == null ? null : "data=" + Data,
                Type == null ? null : "type=" + Type,
                Package == null ? null : "package=" + Package,
                Component == null ? null : "component=" + Component.FullName,
                Flags == 0 ? null : "flags=" + Flags,
                Extras == null ? null : "extras=" + extras
            };
            return "{" + string.Join(" ", parts.Where(p => p != null)) + "}";
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
        bool Commit();
    }

    /// <summary>
    /// Preferences kept as a JSON file under the data folder's shared_prefs.
    /// </summary>
    sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly object fileLock = new object();
        readonly string path;
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();
        bool clear;

        public SharedPreferences(string name)
        {
            path = Path.Combine(DeviceHost.DataDir, "shared_prefs", name + ".json");
        }

        public IDictionary<string, object> All => Read().ToDictionary(p => p.Key, p => (object)p.Value);

        Dictionary<string, string> Read()
        {
            lock (fileLock)
                return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public ISharedPreferencesEditor Edit()
        {
            return new SharedPreferences(Path.GetFileNameWithoutExtension(path));
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            edits[key] = value;
            return this;
        }

        public ISharedPreferencesEditor Remove(string key)
        {
            edits[key] = null;
            return this;
        }

        /// <summary>
        /// As on Android, the clearing is done first at commit, whatever the order of the calls.
        /// </summary>
        public ISharedPreferencesEditor Clear()
        {
            clear = true;
            return this;
        }

        /// <summary>
        /// This writes the file at once, on the calling thread, like Commit; on Android, Apply
        /// writes to storage in the background.
        /// </summary>
        public void Apply()
        {
            Commit();
        }

        /// <summary>
        /// This always returns true, where Android returns false when the write fails; here a
        /// failed read or write throws instead.
        /// </summary>
        public bool Commit()
        {
            lock (fileLock)
            {
                var stored = clear ? new Dictionary<string, string>() : Read();
                foreach (var edit in edits)
                {
                    if (edit.Value == null)
                        stored.Remove(edit.Key);
                    else
                        stored[edit.Key] = edit.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(stored));
            }
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public sealed class ResolveInfo : Java.Lang.Object
    {
    }

    public sealed class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Only this app is installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // Android throws PackageManager.NameNotFoundException for a package that is not
            // installed; this stub throws a plain Java.Lang.Exception instead.
            if (packageName != DeviceHost.PackageName)
                throw new Java.Lang.Exception(packageName + " is not installed");
            return new PackageInfo { VersionName = DeviceHost.VersionName };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            return packageName == DeviceHost.PackageName ? new Intent(Intent.ActionMain).SetPackage(packageName) : null;
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags)
        {
            // At most one entry comes back, with no fields set, however many apps match. Intents
            // are matched only on action, scheme and type, never on categories.
            return DeviceHost.Resolve(intent) == null ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo() };
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            var path = DeviceHost.AppFile("Assets", fileName);
            if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }

    public sealed class Resources : Java.Lang.Object
    {
    }
}
