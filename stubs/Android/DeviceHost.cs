// Stand-in for the Android system under Mono.Android: the app's process with its main (UI) thread,
// the device's clock, storage and apps, the activity stack, services, alarms and notifications.
// stubs/Device drives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Java.Interop;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class DeviceHost
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        // The other apps on this phone: what each one handles. There is no store app and no WhatsApp.
        static readonly (string App, string Action, string Scheme, string Type)[] Apps =
        {
            ("browser", Intent.ActionView, "http", null),
            ("browser", Intent.ActionView, "https", null),
            ("dialer", Intent.ActionDial, "tel", null),
            ("messaging", Intent.ActionSendto, "smsto", null),
            ("messaging", Intent.ActionSend, null, "text/plain"),
            ("mail", Intent.ActionSend, null, "text/html"),
            ("calendar", Intent.ActionEdit, null, "vnd.android.cursor.item/event"),
            ("chooser", Intent.ActionChooser, null, null)
        };
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly List<(long At, PendingIntent Operation)> alarms = new List<(long, PendingIntent)>();
        static readonly List<(int Id, Notification Notification)> notifications = new List<(int, Notification)>();
        static Dictionary<string, string> state;
        static Thread mainThread;
        static volatile bool running;
        static long clock;

        public static string DataDir { get; private set; }
        public static Assembly App { get; private set; }
        public static string PackageName { get; private set; }
        public static string VersionName { get; private set; }
        public static Activity Current { get; private set; }
        public static long Clock => Interlocked.Read(ref clock);

        /// <summary>
        /// Installs the app from the folder of its assembly (manifest, resources, assets), gives it
        /// dataDir as its private storage and launches its MainLauncher activity.
        /// </summary>
        public static void Start(string dataDir, Assembly app)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", DataDir);
            App = app;
            var manifest = XDocument.Load(AppFile("Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(AndroidNs + "versionName");
            var statePath = Path.Combine(DataDir, "device.json");
            state = File.Exists(statePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(statePath)) : new Dictionary<string, string>();
            if (GetState("android_id") == null)
                SetState("android_id", Guid.NewGuid().ToString("N").Substring(0, 16));
            mainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mainThread.Start();
            Android.App.Application.Context = new Android.App.Application();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(new Intent(Android.App.Application.Context, launcher).SetAction(Intent.ActionMain));
        }

        public static void Print(string line)
        {
            lock (queue)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public static string GetState(string key)
        {
            lock (state)
                return state.TryGetValue(key, out var value) ? value : null;
        }

        public static void SetState(string key, string value)
        {
            lock (state)
            {
                state[key] = value;
                File.WriteAllText(Path.Combine(DataDir, "device.json"), JsonSerializer.Serialize(state));
            }
        }

        public static string AppFile(params string[] parts)
        {
            return Path.Combine(new[] { Path.GetDirectoryName(App.Location) }.Concat(parts).ToArray());
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        public static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == mainThread)
                action();
            else
                Post(action);
        }

        static void Loop()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Print("app crashed: " + ex);
                    Environment.Exit(1);
                }
                running = false;
            }
        }

        /// <summary>
        /// Returns once the main thread and the thread pool have had nothing to do for a moment.
        /// </summary>
        public static void Settle()
        {
            for (int quiet = 0; quiet < 3;)
            {
                Thread.Sleep(5);
                ThreadPool.GetMaxThreads(out int max, out _);
                ThreadPool.GetAvailableThreads(out int available, out _);
                bool idle = max == available && ThreadPool.PendingWorkItemCount == 0 && queue.Count == 0 && !running;
                quiet = idle ? quiet + 1 : 0;
            }
        }

        /// <summary>
        /// Lets the given time pass on the device's clock, firing the alarms that fall due.
        /// </summary>
        public static void Wait(double seconds)
        {
            // Device time moves only here and in the alarm loop below, so alarms fire only inside
            // Wait, in order of due time. For example, with alarms at 2000 and 5000 and the clock
            // at 0, Wait(3) sets end to 3000, fires the 2000 one with the clock at 2000, stops at
            // the 5000 one because it is past end, and leaves the clock at 3000.
            long end = Clock + (long)(seconds * 1000);
            while (true)
            {
                (long At, PendingIntent Operation) due;
                lock (alarms)
                {
                    due = alarms.Where(a => a.At <= end).OrderBy(a => a.At).FirstOrDefault();
                    if (due.Operation == null)
                        break;
                    alarms.Remove(due);
                }
                Interlocked.Exchange(ref clock, Math.Max(Clock, due.At));
                Print("alarm fired: " + due.Operation.Intent);
                due.Operation.Send();
                Settle();
            }
            Interlocked.Exchange(ref clock, end);
            Settle();
        }

        internal static void SetAlarm(long triggerAt, PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.Equals(operation));
                alarms.Add((triggerAt, operation));
            }
        }

        /// <summary>
        /// An explicit intent replaces the current activity, and the one it replaces is never
        /// brought back. ClearTop and the other flags are ignored. The old activity is paused and
        /// stopped before the new one is created. Android's order differs: it pauses the old
        /// activity, creates, starts and resumes the new one, and only then stops the old one.
        /// </summary>
        internal static void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                Print("activity started: " + intent);
                Post(() =>
                {
                    var previous = Current;
                    Current = (Activity)Activator.CreateInstance(intent.Component);
                    Current.Intent = intent;
                    Current.Title = intent.Component.GetCustomAttribute<ActivityAttribute>()?.Label;
                    previous?.PerformStop();
                    Current.PerformCreate();
                });
                return;
            }
            // An implicit intent is only printed once an app in Apps accepts it, and nothing runs
            // in that app. An intent that no app accepts throws ActivityNotFoundException on the
            // calling thread.
            var app = Resolve(intent);
            if (app == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            Print("activity started in " + app + ": " + intent);
        }

        internal static string Resolve(Intent intent)
        {
            if (intent.Package != null && intent.Package != PackageName)
                return null;
            return Apps.Where(a => a.Action == intent.Action && (a.Scheme == null || a.Scheme == intent.Data?.Scheme) && (a.Type == null || a.Type == intent.Type))
                .Select(a => a.App).FirstOrDefault();
        }

        internal static void SendBroadcast(Intent intent)
        {
            Post(() => ((BroadcastReceiver)Activator.CreateInstance(intent.Component)).OnReceive(Android.App.Application.Context, intent));
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (notifications)
            {
                notifications.RemoveAll(n => n.Id == id);
                notifications.Add((id, notification));
            }
            Print($"notification {id}: {notification.Title} / {notification.Text} (tap opens {notification.ContentIntent?.Intent})");
        }

        /// <summary>
        /// The user taps the newest notification.
        /// </summary>
        public static void Tap()
        {
            Notification notification;
            lock (notifications)
            {
                if (notifications.Count == 0)
                {
                    Print("no notification to tap");
                    return;
                }
                notification = notifications[^1].Notification;
                if (notification.AutoCancel)
                    notifications.RemoveAt(notifications.Count - 1);
            }
            notification.ContentIntent?.Send();
        }

        /// <summary>
        /// Creates the app's service whose IntentFilter names the action, as Android resolves it.
        /// </summary>
        public static Service CreateService(string action)
        {
            var type = App.GetTypes().First(t => t.GetCustomAttribute<ServiceAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            return (Service)Activator.CreateInstance(type);
        }

        /// <summary>
        /// The page's script calls name.method(argument) on the JavaScript interface of the current
        /// activity's web view, as WebView's JavaBridge thread does.
        /// </summary>
        public static void InvokeJavascript(string name, string method, string argument)
        {
            var webView = Current?.ContentView?.Descendants().OfType<WebView>().LastOrDefault(w => w.Interfaces.ContainsKey(name));
            if (webView == null)
            {
                Print("no page with " + name);
                return;
            }
            var target = webView.Interfaces[name];
            var call = target.GetType().GetMethods().First(m => m.GetCustomAttribute<ExportAttribute>()?.Name == method
                && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            try
            {
                call.Invoke(target, new object[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                Print("script error: " + ex.InnerException.Message);
            }
        }

        /// <summary>
        /// The user taps the action bar's up arrow.
        /// </summary>
        public static void PressHome()
        {
            Post(() => Current.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home)));
        }

        internal static int ResourceId(string kind, string name)
        {
            return (int)ResourceClass(kind).GetField(name).GetRawConstantValue();
        }

        public static string ResourceName(string kind, int id)
        {
            return ResourceClass(kind).GetFields().FirstOrDefault(f => (int)f.GetRawConstantValue() == id)?.Name;
        }

        static Type ResourceClass(string kind)
        {
            var designer = App.GetCustomAttribute<ResourceDesignerAttribute>().FullName;
            return App.GetType(designer + "+" + kind);
        }
    }
}
