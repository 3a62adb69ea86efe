// The phone for the Android stand-in: installs and launches the app with DATA_DIR as its private
// storage, then does what each command on standard input says (see ../shared/JOBS.md).
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Device DATA_DIR");
                return 2;
            }
            DeviceHost.Start(args[0], typeof(CricketApp.Droid.MainActivity).Assembly);
            DeviceHost.Settle();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                DeviceHost.Print("> " + line);
                var parts = line.Split(' ', 2);
                var argument = parts.Length > 1 ? parts[1] : "";
                switch (parts[0])
                {
                    case "js":
                        foreach (var request in argument.Split(" | "))
                            DeviceHost.InvokeJavascript("JSBridge", "invokeAction", request);
                        break;
                    case "home":
                        DeviceHost.PressHome();
                        break;
                    case "screen":
                        DeviceHost.Post(Screen);
                        break;
                    case "push":
                        var data = argument.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                            .ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                        ((FirebaseMessagingService)DeviceHost.CreateService("com.google.firebase.MESSAGING_EVENT")).OnMessageReceived(new RemoteMessage(data));
                        break;
                    case "token":
                        DeviceHost.SetState("firebase_token", argument);
                        ((FirebaseInstanceIdService)DeviceHost.CreateService("com.google.firebase.INSTANCE_ID_EVENT")).OnTokenRefresh();
                        break;
                    case "tap":
                        DeviceHost.Tap();
                        break;
                    case "wait":
                        DeviceHost.Wait(double.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    default:
                        DeviceHost.Print("unknown command: " + parts[0]);
                        break;
                }
                DeviceHost.Settle();
            }
            return 0;
        }

        /// <summary>
        /// Prints what the current activity shows: window colours, title and action bar, then each
        /// view with its id, type, visibility and text, or the page a web view shows.
        /// </summary>
        static void Screen()
        {
            var activity = DeviceHost.Current;
            DeviceHost.Print($"window: status bar {activity.Window.StatusBarColor}, navigation bar {activity.Window.NavigationBarColor}");
            DeviceHost.Print("title: " + activity.Title);
            if (activity is AppCompatActivity compat && compat.SupportActionBar != null)
                DeviceHost.Print("action bar: toolbar" + (compat.SupportActionBar.HomeAsUp ? " with up arrow" : ""));
            foreach (var view in activity.ContentView.Descendants())
            {
                var id = DeviceHost.ResourceName("Id", view.Id) ?? "-";
                var shows = view is TextView text ? " \"" + text.Text + "\"" : view is WebView web ? " shows " + web.Url : "";
                DeviceHost.Print($"view {id} {view.GetType().Name} {view.Visibility}{shows}");
            }
        }
    }
}
