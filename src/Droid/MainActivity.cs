/*
 * Hosts the app's screens as fragments in one container and prepares shared state before any of
 * them runs. OnCreate colors the system bars, publishes itself through Current, makes sure
 * Helpers.Application.Current exists and records device details in its Properties. On a fresh
 * start it also sets up Firebase on a worker thread and adds MainFragment. Later screens are
 * stacked with bringFragment and removed with goBack, which the action bar's up arrow calls. A
 * launch Intent flagged as a push passes its value to Process.ProcessPushStatus.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using System;
using Android.Graphics;
using CricketApp.Helpers;
using CricketApp.Services;

using Android.Provider;
using System.Threading.Tasks;
using Android.Support.V4.App;
using CricketApp;
using Firebase;
using Firebase.Analytics;
using Firebase.Crash;
using Firebase.Iid;
using Android.Content;

namespace CricketApp.Droid
{
    [Activity(Label = "Like Cricket – Live Cricket Scores, Matches, Videos, News", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true,
        NoHistory = false, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : AppCompatActivity, View.IOnClickListener
    {

        /// <summary>
        /// Static handle the fragments use to reach this activity's views and action bar; set in
        /// OnCreate, so it points at the most recently created instance.
        /// </summary>
        public static MainActivity Current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                // Only on Lollipop or later, where the window has status and navigation bar color
                // setters; both bars get the same color.
                Window.SetBackgroundDrawable(null);
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Color.ParseColor("#5363fe"));
                Window.SetNavigationBarColor(Color.ParseColor("#5363fe"));
            }
            SetContentView(Resource.Layout.Main);
            // Assigned after SetContentView, so fragments that look up activity views such as the
            // loader or versionTitle find them.
            Current = this;

            // Must exist before StoreDeviceDetails and the Firebase task, because both write to
            // its Properties.
            if (Helpers.Application.Current == null)
                Helpers.Application.Current = new Helpers.Application();

            StoreDeviceDetails();
            // A null state means a fresh start; on recreation the fragment manager restores the
            // fragments already added, so adding MainFragment again would stack a duplicate.
            if (savedInstanceState == null)
            {
                // Firebase setup and the token lookup run off the UI thread; firebaseAnalytics
                // stays null until this task assigns it.
                Task.Run(() =>
                {
                    FirebaseOptions options = new FirebaseOptions.Builder().SetApplicationId("YOUR_FIREBASE_APP_ID").SetApiKey("YOUR_FIREBASE_API_KEY").SetGcmSenderId("YOUR_GCM_SENDER_ID").Build();
                    var apps = FirebaseApp.GetApps(this);
                    // Reuses an already initialized Firebase app and only builds one from the
                    // options when none exists.
                    FirebaseApp app = apps.Count > 0 ? apps[0] : FirebaseApp.InitializeApp(this, options);
                    firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
                    FirebaseCrash.GetInstance(app);
                    var instanceId = FirebaseInstanceId.Instance;
                    var token = instanceId.Token;
                    app.GetToken(true);
                    token = instanceId.Token;
                    var storedToken = "";
                    if (Helpers.Application.Current.Properties.ContainsKey("RegistrationToken"))
                    {
                        storedToken = Helpers.Application.Current.Properties["RegistrationToken"].ToString();
                    }
                    // A new non-empty token is stored and WithToken is set to "1", so the next
                    // MainSync includes it in its request; an unchanged or empty token leaves both
                    // keys alone.
                    if (!string.IsNullOrEmpty(token) && token != storedToken)
                    {
                        if (Helpers.Application.Current.Properties.ContainsKey("RegistrationToken"))
                            Helpers.Application.Current.Properties["RegistrationToken"] = token;
                        else
                            Helpers.Application.Current.Properties.Add("RegistrationToken", token);

                        if (Helpers.Application.Current.Properties.ContainsKey("WithToken"))
                            Helpers.Application.Current.Properties["WithToken"] = "1";
                        else
                            Helpers.Application.Current.Properties.Add("WithToken", "1");
                        Helpers.Application.Current.SavePropertiesAsync();
                    }
                });
                bringFragment(this, MainFragment.newInstance(null), false);
            }

            // The "check" extra marks a launch from a push; its "pnrnumber" extra, or "1" when
            // that is missing or empty, becomes the stored WithMode value.
            var isPush = Intent.Extras != null ? Intent.GetBooleanExtra("check", false) : false;
            if (isPush)
            {
                var pnrnumber = Intent.Extras != null ? Intent.GetStringExtra("pnrnumber") : string.Empty;
                if (!string.IsNullOrEmpty(pnrnumber))
                {
                    Helpers.Process.ProcessPushStatus(pnrnumber);
                }
                else
                {
                    Helpers.Process.ProcessPushStatus("1");
                }
            }
        }
        /// <summary>
        /// Overwrites the device id, platform, model, OS release and app version in Properties on
        /// every start. Nothing is saved here, so these values persist only when a later
        /// SavePropertiesAsync runs, such as the one in InitialSync.
        /// </summary>
        private void StoreDeviceDetails()
        {
            string deviceId = Android.Provider.Settings.Secure.GetString(this.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            string version = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName;
            if (Helpers.Application.Current.Properties.ContainsKey("deviceIdValue"))
                Helpers.Application.Current.Properties["deviceIdValue"] = deviceId;
            else
                Helpers.Application.Current.Properties.Add("deviceIdValue", deviceId);
            if (Helpers.Application.Current.Properties.ContainsKey("platformValue"))
                Helpers.Application.Current.Properties["platformValue"] = "Android";
            else
                Helpers.Application.Current.Properties.Add("platformValue", "Android");
            if (Helpers.Application.Current.Properties.ContainsKey("modelValue"))
                Helpers.Application.Current.Properties["modelValue"] = Build.Model;
            else
                Helpers.Application.Current.Properties.Add("modelValue", Build.Model);
            if (Helpers.Application.Current.Properties.ContainsKey("osVersionValue"))
                Helpers.Application.Current.Properties["osVersionValue"] = Build.VERSION.Release;
            else
                Helpers.Application.Current.Properties.Add("osVersionValue", Build.VERSION.Release);
            // When the stored version differs from the installed one (say "1.0" stored and "1.1"
            // installed), WithUpdate becomes "1", which makes CallSync report "1" so a full sync
            // runs; the new version is then stored.
            if (Helpers.Application.Current.Properties.ContainsKey("appVersionValue"))
            {
                if (!Helpers.Application.Current.Properties["appVersionValue"].ToString().Equals(version))
                {
                    if (Helpers.Application.Current.Properties.ContainsKey("WithUpdate"))
                        Helpers.Application.Current.Properties["WithUpdate"] = "1";
                    else
                        Helpers.Application.Current.Properties.Add("WithUpdate", "1");
                }
                Helpers.Application.Current.Properties["appVersionValue"] = version;
            }
            else
                Helpers.Application.Current.Properties.Add("appVersionValue", version);
        }
        /// <summary>
        /// Uses Add, not Replace, so the previous fragment stays in the container beneath the new
        /// one. With backstack true the transaction gets animations and a back stack entry that
        /// goBack can pop; otherwise the fragment can't be popped. Java exceptions from the commit
        /// are printed and swallowed.
        /// </summary>
        public static void bringFragment(AppCompatActivity appCompatActivity, Android.Support.V4.App.Fragment fragment, bool backstack, string tag = null)
        {
            try
            {
                if (backstack)
                {
                    appCompatActivity.SupportFragmentManager.BeginTransaction()
                        .SetCustomAnimations(Resource.Animation.enter, Resource.Animation.exit, Resource.Animation.pop_enter, Resource.Animation.pop_exit)
                        .Add(Resource.Id.container, fragment, tag).AddToBackStack(null)
                        .Commit();
                }
                else
                {
                    appCompatActivity.SupportFragmentManager
                        .BeginTransaction()
                        .Add(Resource.Id.container, fragment, tag)
                        .Commit();
                }
            }
            catch (Java.Lang.Exception e)
            {
                e.PrintStackTrace();
            }
        }
        public static void goBack(AppCompatActivity appCompatActivity)
        {
            try
            {
                // Pops only when an entry exists, so pressing up on the root screen does nothing.
                if (appCompatActivity.SupportFragmentManager.BackStackEntryCount > 0)
                {
                    appCompatActivity.SupportFragmentManager.PopBackStack();
                }
            }
            catch (Java.Lang.Exception e)
            {
                e.PrintStackTrace();
            }
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // This is the up arrow enabled by HtmlFragment; popping removes that fragment, and
                // the loader it showed is hidden.
                case Android.Resource.Id.Home:
                    goBack(this);
                    Current.FindViewById<Android.Widget.ProgressBar>(Resource.Id.loader).Visibility = ViewStates.Gone;
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        public void OnClick(View v)
        {
        }


        protected override void OnStart()
        {
            base.OnStart();
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        protected override void OnPause() { base.OnPause(); }

        protected override void OnStop() { base.OnStop(); }
        /// <summary>
        /// Assigned by the Firebase task in OnCreate, so it can still be null shortly after start.
        /// </summary>
        public FirebaseAnalytics firebaseAnalytics;
    }
}
