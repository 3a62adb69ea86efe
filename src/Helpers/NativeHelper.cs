/*
 * Connects the shared app code to Android. Static helpers on NativeHelper copy bundled assets into
 * private storage, show toasts, schedule alarms, open calendar, share, dialer and store screens,
 * load AdMob ads and host the app's HTML interface in a WebView. Most device helpers reach the UI
 * through MainActivity.Current and post their work with RunOnUiThread, so they can be called from
 * any thread once that activity exists. The bundled index.html calls back through
 * JavaScriptListener, which runs requests on a background task via Process.Data and hands the
 * encoded result to the page's CS2JS function. Alarms come back as broadcasts to AlarmListener or
 * XAlarmListener, which post notifications that reopen MainActivity.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Gms.Ads;

using XApplication = Android.App.Application;
using Android.Webkit;
using Android.Support.V4.App;
using CricketApp.Droid;
using Android.App;
using Android.Graphics;
using Java.Interop;
using Newtonsoft.Json;
using CricketApp.Services;
using Android.Views;
using Android.Runtime;

namespace CricketApp.Helpers
{
    /// <summary>
    /// Has only static members, so adLoadedTime and geoLocation are process-wide and shared by
    /// every caller.
    /// </summary>
    public class NativeHelper
    {
        #region Class variable declaration

        /// <summary>
        /// AdmobInterstitialListener stamps this each time an interstitial loads, shifted by 330
        /// minutes like the comparison in LoadFullAd. Until then it holds DateTime.MinValue, so the
        /// first LoadFullAd always passes the retry check.
        /// </summary>
        public static DateTime adLoadedTime { get; set; }
        public static GeoLocation geoLocation { get; set; }
        #endregion

        #region Storage Functions
        public static string GetFolder()
        {
            // Mkdirs also creates any missing parent folders, so the returned folder exists after
            // the first call.
            var BasePath = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, "CricketApp");
            if (!BasePath.Exists()) BasePath.Mkdirs();
            return BasePath.Path;
        }

        //This function is to get the local file path of the data folder.
        public static string GetLocalFilePath(string filename, bool isOverride)
        {
            // Personal maps to the app's private files folder, so the copy needs no
            // external-storage permission.
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
            // Runs on every call, so isOverride true replaces the existing copy and drops any
            // changes written to it since the last copy.
            CopyDatabase(path, filename, isOverride);
            return path;
        }

        // Code to Copy the DB from the assets to the local folder
        private static void CopyDatabase(string dbPath, string fileName, bool IsOverride)
        {
            // Copies only when the file is missing or isOverride forces it; otherwise both the
            // local file and the stored Serverdate are left as they are.
            if (!File.Exists(dbPath) || IsOverride)
            {
                using (var br = new BinaryReader(XApplication.Context.Assets.Open(fileName)))
                {
                    // FileMode.Create truncates an existing file, so an override leaves no old
                    // bytes past the new end.
                    using (var bw = new BinaryWriter(new FileStream(dbPath, FileMode.Create)))
                    {
                        byte[] buffer = new byte[4096];
                        int length = 0;

                        // Read returns 0 only at the end of the asset stream. Each pass writes
                        // just the bytes read, so a final partial chunk, e.g. 1000 of 4096, is
                        // copied exactly.
                        while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            bw.Write(buffer, 0, length);
                        }
                    }
                }

                // Serverdate is refreshed only together with a copy, so it records the date text
                // bundled with the asset that is now on disk.
                using (var sr = new StreamReader(XApplication.Context.Assets.Open("dbUpdate.txt")))
                {
                    var value = sr.ReadToEnd().Trim();
                    // The key is checked first because Add throws on a key that already exists.
                    if (Application.Current.Properties.ContainsKey("Serverdate"))
                        Application.Current.Properties["Serverdate"] = value;
                    else Application.Current.Properties.Add("Serverdate", value);
                }

            }
        }

        public static string TrainList()
        {
            using (var sr = new StreamReader(XApplication.Context.Assets.Open("Trains.txt")))
            {
                // Returns the whole bundled Trains.txt as one trimmed string, with no parsing.
                return sr.ReadToEnd().Trim();
            }
        }
        #endregion

        #region Device Functions
        public static void ShowToast(string message)
        {
            MainActivity activity = MainActivity.Current;
            // Toasts must be shown from the UI thread, so the call is posted there and this method
            // returns at once.
            activity.RunOnUiThread(() =>
            {
                Toast.MakeText(activity, message, ToastLength.Short).Show();
            });
        }

        public static void InitToast(string message)
        {
        }

        public static void CheckPermission()
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                // Runtime permissions exist only from API 23. On older versions the install-time
                // grant applies and nothing is done.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    if (activity.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation)
                            != Android.Content.PM.Permission.Granted)
                    {
                        // ShouldShowRequestPermissionRationale is false before the first request
                        // and after the user chose not to be asked again, so the toast appears in
                        // those cases but not after an ordinary refusal.
                        if (!activity.ShouldShowRequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation))
                        {
                            Android.Widget.Toast.MakeText(activity.ApplicationContext, "Location service needed for NearBy", Android.Widget.ToastLength.Long).Show();
                        }
                        // The answer arrives asynchronously in the activity's permission callback
                        // with request code 1337; this method does not wait for it.
                        activity.RequestPermissions(new string[] { Android.Manifest.Permission.AccessFineLocation }, 1337);
                    }
                }
            });
        }

        public static string SaveText(string filename, string text)
        {
            // Writes to the app's private folder and replaces any file of that name, because
            // append is false. Returns the full path.
            var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), filename);
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                writer.Write(text);
                writer.Close();
            }
            return path;
        }

        public static void SetAlarm(DateTime dateTime, alarm alarm)
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                string message = "This is a alarm for PNR" + alarm.alarmpnr + " for the journey starting from " + alarm.from_station + " to " + alarm.to_station;
                Android.Content.Intent alarmIntent = new Android.Content.Intent(XApplication.Context, typeof(XAlarmListener));
                alarmIntent.PutExtra("message", message);
                alarmIntent.PutExtra("title", alarm.alarmpnr);
                // The alarm id is the request code, and UpdateCurrent keeps one pending intent per
                // id. Scheduling again with the same id replaces its extras and its AlarmManager
                // entry, while alarms with different ids coexist.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(XApplication.Context, (int)alarm.id, alarmIntent, PendingIntentFlags.UpdateCurrent);
                AlarmManager alarmManager = (AlarmManager)XApplication.Context.GetSystemService(Context.AlarmService);
                // The wall-clock gap is added to the boot-relative elapsed clock. For example, a
                // time 2 hours ahead gives ElapsedRealtime() + 7,200,000 ms. A time already past
                // gives a negative gap, and AlarmManager fires a past trigger at once.
                var diff = dateTime - DateTime.Now;
                // ElapsedRealtimeWakeup wakes a sleeping device, unlike the ElapsedRealtime type
                // used by LocalSchedule.
                alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + Convert.ToInt64(diff.TotalMilliseconds), pendingIntent);
            });
        }

        public static void CreateEvent(DateTime startTime, string title, string description, string location)
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                // ActionEdit with the calendar event MIME type opens an event editor with these
                // fields filled in, so the user confirms before anything is saved. The end is one
                // hour after the start: 10:00 gives 11:00. new DateTimeOffset treats a Local or
                // Unspecified time as device-local when converting to epoch milliseconds.
                Intent intent = new Intent(Intent.ActionEdit)
                .SetType("vnd.android.cursor.item/event")
                .PutExtra("dtstart", new DateTimeOffset(startTime).ToUnixTimeMilliseconds())
                .PutExtra("dtend", new DateTimeOffset(startTime.AddHours(1)).ToUnixTimeMilliseconds())
                .PutExtra("title", title)
                .PutExtra("calendar_color", Android.Graphics.Color.Rgb(158, 1, 26))
                .PutExtra("description", description)
                .PutExtra("eventLocation", location);

                activity.StartActivity(intent);
            });
        }

        public static void ShareText(ShareData obj)
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                // Type holds the integer value of Enums.ShareOptions. Any value other than Email,
                // Whatsapp or SMS falls through to the plain share sheet at the end.
                if (obj.Type == (int)Enums.ShareOptions.Email)
                {
                    Intent email = new Intent(Android.Content.Intent.ActionSend);
                    if (email != null)
                    {
                        email.SetType("text/html");
                        email.PutExtra(Intent.ExtraSubject, obj.Subject);
                        // Html.FromHtml turns the HTML message into styled text, so mail apps show
                        // formatting instead of tags.
                        email.PutExtra(Intent.ExtraText, Android.Text.Html.FromHtml(obj.Message));
                        activity.StartActivity(Intent.CreateChooser(email, "Email:"));
                    }
                }
                else if (obj.Type == (int)Enums.ShareOptions.Whatsapp)
                {
                    Intent waIntent = new Intent(Android.Content.Intent.ActionSend);
                    // GetLaunchIntentForPackage returns null when the package is not installed.
                    // The QueryIntentActivities check further requires that some activity resolves
                    // that launch intent.
                    var whatsappInstalledOrNot = activity.ApplicationContext.PackageManager.GetLaunchIntentForPackage("com.whatsapp");
                    if (whatsappInstalledOrNot != null && activity.ApplicationContext.PackageManager.QueryIntentActivities(whatsappInstalledOrNot, 0).Count != 0)
                    {
                        waIntent.SetType("text/plain");
                        // SetPackage limits the send to WhatsApp, so the chooser offers only its
                        // targets.
                        waIntent.SetPackage("com.whatsapp");
                        waIntent.PutExtra(Intent.ExtraText, obj.Message);
                        activity.StartActivity(Intent.CreateChooser(waIntent, obj.Subject));
                    }
                    else
                    {
                        ShowToast("Whatsapp is not installed on the device");
                    }
                }
                else if (obj.Type == (int)Enums.ShareOptions.SMS)
                {
                    // An smsto: URI with no number opens the messaging app with an empty recipient
                    // and sms_body prefilled.
                    Android.Net.Uri uri = Android.Net.Uri.Parse("smsto:");
                    Intent sharingIntent = new Intent(Intent.ActionSendto, uri);
                    sharingIntent.PutExtra("sms_body", obj.Message);
                    activity.StartActivity(sharingIntent);
                }
                else
                {
                    Intent email = new Intent(Android.Content.Intent.ActionSend);
                    if (email != null)
                    {
                        email.SetType("text/plain");
                        email.PutExtra(Intent.ExtraSubject, obj.Subject);
                        email.PutExtra(Intent.ExtraText, obj.Message);
                        // ExtraEmail expects an array of addresses, so the single To value is
                        // wrapped in a one-element array.
                        email.PutExtra(Intent.ExtraEmail, new string[] { obj.To });
                        activity.StartActivity(Intent.CreateChooser(email, "Share:"));
                    }
                }
            });
        }

        public static void PhoneCall(string phone_number)
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                // ActionDial opens the dialer with the number filled in and leaves placing the
                // call to the user, so no call permission is needed.
                var uri = Android.Net.Uri.Parse("tel:" + phone_number);
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionDial, uri);
                activity.StartActivity(intent);
            });
        }

        public static void LocalSchedule(DateTime dateTime, string title, string message, string mode, string data)
        {
            MainActivity activity = MainActivity.Current;
            activity.RunOnUiThread(() =>
            {
                Android.Content.Intent alarmIntent = new Android.Content.Intent(activity, typeof(AlarmListener));
                alarmIntent.PutExtra("message", message);
                alarmIntent.PutExtra("title", title);

                // Only the pnrnumber mode attaches data. AlarmListener later forwards it to
                // MainActivity; other modes ignore data.
                if (mode == "pnrnumber")
                {
                    alarmIntent.PutExtra("pnrnumber", data);
                }

                // Request code 0 with UpdateCurrent makes every LocalSchedule call share one
                // pending intent. A new schedule therefore replaces the previous pending one and
                // overwrites its extras.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(activity, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);
                AlarmManager alarmManager = (AlarmManager)activity.GetSystemService(Context.AlarmService);
                // ElapsedRealtime does not wake the device; a trigger due during sleep is
                // delivered at the next wake. The delay is the gap from now to dateTime, worked
                // out as in SetAlarm.
                alarmManager.Set(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + Convert.ToInt64((dateTime - DateTime.Now).TotalMilliseconds), pendingIntent);
            });
        }

        public static bool HasConnection()
        {
            try
            {
                // A successful DNS lookup of a well-known host counts as online. The call blocks
                // until resolution ends, and any exception yields false.
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch { return false; }
        }

        public static void LoadFullAd(string id)
        {
            // Seconds since the last interstitial loaded. Both sides add the same 330 minutes, so
            // the shift cancels out, and Math.Abs keeps the value positive if the stored time is
            // ahead of now.
            var loadedtimer = Math.Abs((DateTime.UtcNow.AddMinutes(330) - adLoadedTime).TotalSeconds);
            // AdRetry must be present and numeric; a missing key or non-integer text throws before
            // anything is loaded or logged. Example: with AdRetry 120, a last ad 90 s ago skips
            // loading, and one 150 s ago loads a new one.
            int retryVal = int.Parse(Application.Current.Properties["AdRetry"].ToString());
            if (loadedtimer >= retryVal)
            {
                MainActivity activity = MainActivity.Current;
                activity.RunOnUiThread(() =>
                {
                    var item = new Random().Next(1, 3);
                    if (item != 1)
                    {
                        // Loading and showing both happen later in the listener. adLoadedTime
                        // changes only on a successful load, so a failed load leaves the gate open
                        // for the next call.
                        BindAdmobInterstitialAd(id);
                    }
                    else
                    {
                        BindAdmobInterstitialAd(id);
                    }
                
                });
            }


            // Logged on every call, whether or not an ad was requested.
            LogFireAnalytics(id);
        }

        public static void LoadBannerAd(Android.Views.View view)
        {
            var item = new Random().Next(1, 3);
            if (item != 1)
            {
                BindAdmobBannerAd(view);
            }
            else
            {
                BindAdmobBannerAd(view);
            }

        }

        public static void LoadNativeAd(Android.Views.View view)
        {
            var item = new Random().Next(1, 3);
            if (item != 1) BindAdmobNativeAd(view);
            else BindAdmobNativeAd(view);
        }

        public static void BindAdmobBannerAd(Android.Views.View view)
        {
            try
            {
                // ad_view must be a LinearLayout inside the given view. If it is absent, AddView
                // throws and the empty catch leaves the screen without a banner.
                LinearLayout bannerContainer = view.FindViewById<LinearLayout>(Resource.Id.ad_view);

                AdView adView = new AdView(MainActivity.Current);
                adView.AdSize = AdSize.Banner;
                adView.AdUnitId = "YOUR_BANNER_AD_UNIT_ID";                
                // The listener shows the view once an ad arrives and hides it on failure.
                AdmobBannerListener listener = new AdmobBannerListener(adView);
                adView.AdListener = listener;
                var request = new AdRequest.Builder().Build();
                adView.LoadAd(request);
                adView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                // LoadAd returns at once, so the view is attached empty and the ad fills it when
                // the request completes.
                bannerContainer.AddView(adView);
            }
            catch (Exception) {
            
            }
        }

        public static void BindFacebookBannerAd(Android.Views.View view)
        {
        }

        public static void BindAdmobNativeAd(Android.Views.View view)
        {
            // Unlike the banner path there is no try/catch here, so a missing ad_native container
            // throws to the caller.
            LinearLayout bannerContainer = view.FindViewById<LinearLayout>(Resource.Id.ad_native);

            NativeExpressAdView adView = new NativeExpressAdView(MainActivity.Current);
            // MediumRectangle is the 300x250 dp ad size.
            adView.AdSize = AdSize.MediumRectangle;
            adView.AdUnitId = "YOUR_NATIVE_AD_UNIT_ID";
            AdmobNativeListener listener = new AdmobNativeListener(adView);
            adView.AdListener = listener;
            var request = new AdRequest.Builder().Build();
            adView.LoadAd(request);
            adView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            bannerContainer.AddView(adView);
        }

        public static void BindFacebookNativeAd(Android.Views.View view)
        {
        }

        public static void BindAdmobInterstitialAd(string id)
        {
            // Built on the application context. Its listener, not this method, shows it as soon as
            // it loads.
            InterstitialAd interstitialAd = new InterstitialAd(MainActivity.Current.ApplicationContext);
            interstitialAd.AdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
            AdmobInterstitialListener listener = new AdmobInterstitialListener(interstitialAd);
            interstitialAd.AdListener = listener;
            var request = new AdRequest.Builder().Build();
            interstitialAd.LoadAd(request);
        }


        public static void BindFacebookInterstitialAd(string id)
        {
        }


        public static void BindWebView(Android.Views.View view, string url = null)
        {
            // Requires a WebView with id webView inside the given view. The settings up to the
            // branch apply to both modes.
            Android.Webkit.WebView webView = view.FindViewById<Android.Webkit.WebView>(Resource.Id.webView);
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetAppCacheEnabled(true);
            webView.Settings.AllowFileAccess = true;
            webView.Settings.AllowContentAccess = true;
            webView.Settings.SetPluginState(WebSettings.PluginState.On);
            // WebViewListener reveals the web frame and hides the splash views once a page has
            // fully loaded.
            webView.SetWebViewClient(new WebViewListener());
            webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());

            // A url shows one link, image or file. No url loads the bundled app page with the JS
            // bridge.
            if (!string.IsNullOrEmpty(url))
            {
                // Initial scale 1 with overview mode and wide viewport fits wide pages to the
                // screen width; the 115 text zoom enlarges the text.
                webView.SetInitialScale(1);
                webView.Settings.BuiltInZoomControls = true;
                webView.Settings.TextZoom = 115;
                webView.Settings.LoadWithOverviewMode = true;
                webView.Settings.UseWideViewPort = true;
                webView.Settings.JavaScriptCanOpenWindowsAutomatically = false;
                // Pages opened by url get no file-URL cross-origin access, in contrast to the
                // bundled-page branch below.
                webView.Settings.AllowFileAccessFromFileURLs = false;
                webView.Settings.AllowUniversalAccessFromFileURLs = false;

                webView.ZoomIn();
                string urlLower = url.ToLower();
                if (urlLower.Contains("http://") || urlLower.Contains("https://") || urlLower.Contains("goo.gl/"))
                {
                    if (!urlLower.Contains("http")) webView.LoadUrl("http://" + url);
                    else webView.LoadUrl(url);
                }
                else
                {
                    bool page_found = false;
                    // Any url containing '.png' is treated as an asset under www/, not as a device
                    // file.
                    if (urlLower.Contains(".png"))
                    {
                        try
                        {
                            // Assets.Open throws when the asset does not exist, and the catch then
                            // leaves page_found false. The stream is opened only to test that the
                            // asset exists.
                            XApplication.Context.Assets.Open("www/" + url).Dispose();
                            page_found = true;
                            string HTML_String = string.Format("<html><body><img src='{0}' style='width:100%;'/></body></html>", url);
                            // The base URL makes the relative img src resolve inside the bundled
                            // www folder.
                            webView.LoadDataWithBaseURL("file:///android_asset/www/", HTML_String, "text/html", "UTF-8", null);
                        }
                        catch { }
                    }
                    else if (System.IO.File.Exists(url))
                    {
                        page_found = true;
                        webView.LoadUrl(string.Format("file:///{0}", url));
                    }

                    if (!page_found)
                    {
                        // Shown when the png asset is missing, or when the url is neither a web
                        // address nor an existing file.
                        webView.LoadData("<html><body><center><h2>Unable to load requested file</h2></center></body></html>", "text/html", "UTF-8");
                    }
                }

            }
            else
            {
                // The bundled app needs DOM storage and file-URL access to load its local
                // resources from android_asset.
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.AllowFileAccessFromFileURLs = true;
                webView.Settings.AllowUniversalAccessFromFileURLs = true;
                // Page script calls JSBridge.invokeAction('mode#data'). The bridge is registered
                // before LoadUrl so that the first page can use it.
                webView.AddJavascriptInterface(new JavaScriptListener(webView), "JSBridge");
                webView.LoadUrl(string.Format("file:///android_asset/www/{0}", "index.html"));
            }
        }

        public static void LogFireAnalytics(string Action)
        {
            var analyticsParams = new Bundle();
            analyticsParams.PutString("content_type", "Page");
            analyticsParams.PutString("item_id", Action);
            analyticsParams.PutString("item_name", Action);
            // Requires MainActivity.Current with firebaseAnalytics already set. The action string
            // is sent as both item_id and item_name of a select_content event.
            CricketApp.Droid.MainActivity.Current.firebaseAnalytics.LogEvent("select_content", analyticsParams);
        }

        public static void PushAsync()
        {
        }
        #endregion
    }

    public class JavaScriptListener : Java.Lang.Object
    {
        #region Class variable declaration
        /// <summary>
        /// Token source of the most recent background request. Each new request replaces it, so
        /// Cancel reaches only the latest request; earlier tasks keep their own tokens.
        /// </summary>
        CancellationTokenSource cts;
        #endregion

        public JavaScriptListener(Android.Webkit.WebView webView)
        {
        }
        #region HTML JS Interoperability Functions

        /// <summary>
        /// Export sets the Java method name that script calls, and JavascriptInterface makes it
        /// reachable from the page. The WebView invokes it on a background thread, not the UI
        /// thread.
        /// </summary>
        [Export("invokeAction")]
        [JavascriptInterface]
        public void InvokeAction(string request)
        {
            // Expects 'mode#data' with data URL-encoded. For example, '7#a%20b' gives mode 7 and
            // data 'a b' once ProcessData decodes it. Without '#' this throws
            // IndexOutOfRangeException, a non-numeric mode throws FormatException, and anything
            // after a second unencoded '#' is dropped.
            int mode = Convert.ToInt32(request.Split('#')[0]);
            string data = request.Split('#')[1];
            ProcessData(mode, data);
        }

        private string ProcessData(int mode, string data)
        {
            FrameLayout frame = MainActivity.Current.FindViewById<FrameLayout>(Resource.Id.my_web_frame);
            Android.Webkit.WebView webView = frame.FindViewById<Android.Webkit.WebView>(Resource.Id.webView);
            // Decoding is skipped for null or empty data, which is passed on unchanged.
            data = !string.IsNullOrEmpty(data) ? WebUtility.UrlDecode(data) : data;
            string response = "";
            // Exit, PNRComplete and Cancel are handled here. Every other mode goes to Process.Data
            // on a background task.
            if (mode == (int)CS2JS.Exit)
            {
                var request_data = JsonConvert.DeserializeObject<HTML_RequestData>(data);
                // A request with a title opens that content in a new HtmlFragment; without one,
                // the app's store page is opened.
                if (!string.IsNullOrEmpty(request_data.Title))
                {
                    MainActivity.Current.RunOnUiThread(() =>
                    {
                        MainActivity.bringFragment(MainActivity.Current, HtmlFragment.newInstance(null, request_data), true);
                    });
                }
                else
                {
                    var context = MainActivity.Current;
                    string appPackageName = "com.renmeria.likecricket";
                    try
                    {
                        context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackageName)));
                    }
                    catch (Android.Content.ActivityNotFoundException)
                    {
                        context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName)));
                    }
                }
            }
            else if (mode == (int)CS2JS.PNRComplete)
            {

            }
            else if (mode == (int)CS2JS.Cancel)
            {
                // Cancelling only marks the token. Process.Data stops early only if it checks the
                // token, but the result is dropped either way.
                if (cts != null) cts.Cancel(true);
            }
            else
            {
                cts = new CancellationTokenSource();
                // The token is passed both as state and as the cancellation token. A task
                // cancelled before it starts never runs, and a running task reads its own token
                // from the state.
                Task.Factory.StartNew((object stateObject) =>
                {
                    try
                    {
                        var token = (CancellationToken)stateObject;
                        response = Process.Data(mode, data,token);
                        // Spaces become %20 rather than '+', so the page can decode with
                        // decodeURIComponent, which leaves '+' as is. For example, 'a b' becomes
                        // 'a%20b'.
                        response = !string.IsNullOrEmpty(response) ? WebUtility.UrlEncode(response).Replace("+", "%20") : response;
                        // A cancel that arrived while Process.Data ran ends the task here, so the
                        // page gets no result for a cancelled request.
                        if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();
                        if (!token.IsCancellationRequested)
                        {
                            // WebView calls must run on the UI thread. The page's CS2JS(mode,
                            // 'encoded') function receives the result.
                            MainActivity.Current.RunOnUiThread(() => { webView.EvaluateJavascript(string.Format("javascript: CS2JS({0},'{1}');", mode, response), null); });
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }, cts.Token, cts.Token);
            }
            // Results reach the page through CS2JS, not this return value. The task assigns
            // response later, so the value returned here is normally still empty.
            return response;
        }
        #endregion
    }

    public class WebViewListener : WebViewClient
    {
        public override void OnPageFinished(Android.Webkit.WebView webView, string url)
        {
            // Only when Progress is 100 does it reveal the web frame and hide the progress bar,
            // logo and label that covered it.
            if (webView.Progress == 100)
            {
                MainActivity.Current.FindViewById<FrameLayout>(Resource.Id.my_web_frame).Visibility = ViewStates.Visible;                
                MainActivity.Current.FindViewById<ProgressBar>(Resource.Id.myprogressBar1).Visibility = ViewStates.Gone;
                MainActivity.Current.FindViewById<ImageView>(Resource.Id.bg_logo1).Visibility = ViewStates.Gone;
                MainActivity.Current.FindViewById<TextView>(Resource.Id.label_app_text).Visibility = ViewStates.Gone;

            }
        }
    }

    public class ChromeViewListener : Android.Webkit.WebChromeClient
    {
        public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
        {
            // Does the same reveal as WebViewListener, driven by progress updates instead of
            // page-finished events.
            if (newProgress == 100)
            {
                MainActivity.Current.FindViewById<FrameLayout>(Resource.Id.my_web_frame).Visibility = ViewStates.Visible;
                MainActivity.Current.FindViewById<ProgressBar>(Resource.Id.myprogressBar1).Visibility = ViewStates.Gone;
                MainActivity.Current.FindViewById<ImageView>(Resource.Id.bg_logo1).Visibility = ViewStates.Gone;
                MainActivity.Current.FindViewById<TextView>(Resource.Id.label_app_text).Visibility = ViewStates.Gone;
            }
        }
    }

    public class JavaScriptResult : Java.Lang.Object, Android.Webkit.IValueCallback
    {
        public void OnReceiveValue(Java.Lang.Object result)
        {
            // The cast gives null for a null result; the value is not passed anywhere.
            var resultValue = (Java.Lang.String)result;
        }
    }

    

    #region Notification
    /// <summary>
    /// The BroadcastReceiver attribute registers the class, so the pending intents from
    /// LocalSchedule can target it.
    /// </summary>
    [BroadcastReceiver]
    public class AlarmListener : BroadcastReceiver
    {
        public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
        {
            // pnrnumber is null unless the schedule was made in pnrnumber mode, and only a
            // non-empty value is forwarded.
            string message = intent.GetStringExtra("message");
            string title = intent.GetStringExtra("title");
            string pnrnumber = intent.GetStringExtra("pnrnumber");

            Android.Content.Intent resultIntent = new Android.Content.Intent(context, typeof(MainActivity));
            if (!string.IsNullOrEmpty(pnrnumber))
            {
                resultIntent.PutExtra("pnrnumber", pnrnumber);
            }
            resultIntent.PutExtra("check", true);
            // CancelCurrent replaces any earlier pending intent with request code 0, so tapping
            // opens MainActivity with this alarm's extras.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.CancelCurrent);
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);

            NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(message);
            int resourceId = 0;
            var wearableExtender = new NotificationCompat.WearableExtender()
                .SetBackground(BitmapFactory.DecodeResource(context.Resources, resourceId));

            Notification notification = new NotificationCompat.Builder(context)
                .SetContentIntent(resultPendingIntent)
                .SetSmallIcon(Resource.Mipmap.icon1)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(bigTextStyle)
                .SetAutoCancel(true)
                .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                .Extend(wearableExtender)
                .Build();
            // Notification id 0 makes each new notification replace the one still shown.
            notificationManager.Notify(0, notification);
        }
    }

    [BroadcastReceiver]
    public class XAlarmListener : BroadcastReceiver
    {
        /// <summary>
        /// Works like AlarmListener for broadcasts from SetAlarm, and also sets a custom sound.
        /// </summary>
        public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
        {
            string message = intent.GetStringExtra("message");
            string title = intent.GetStringExtra("title");
            string pnrnumber = intent.GetStringExtra("pnrnumber");

            Android.Content.Intent resultIntent = new Android.Content.Intent(context, typeof(MainActivity));
            if (!string.IsNullOrEmpty(pnrnumber))
            {
                resultIntent.PutExtra("pnrnumber", pnrnumber);
            }
            resultIntent.PutExtra("check", true);
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.CancelCurrent);
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(context);

            NotificationCompat.BigTextStyle bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(message);
            int resourceId = 0;
            var wearableExtender = new NotificationCompat.WearableExtender()
                .SetBackground(BitmapFactory.DecodeResource(context.Resources, resourceId));

            Android.Net.Uri sound = Android.Net.Uri.Parse("android.resource://" + context.PackageName + "/" + Resource.Raw.notify);

            Notification notification = new NotificationCompat.Builder(context)
                .SetContentIntent(resultPendingIntent)
                .SetSmallIcon(Resource.Mipmap.icon1)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(bigTextStyle)
                .SetSound(sound)
                .SetAutoCancel(true)
                .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                .Extend(wearableExtender)
                .Build();
            // Uses id 0 like AlarmListener, so a notification of either kind replaces one of the
            // other.
            notificationManager.Notify(0, notification);
        }
    }

    #endregion

    #region Admob AD

    public class AdmobBannerListener : AdListener
    {
        #region Variables
        AdView adView = null;
        #endregion

        public AdmobBannerListener(AdView _adView)
        {
            adView = _adView;
        }
        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            if (adView != null)
            {
                // SetMinimumHeight reserves the ad's height so the container does not collapse
                // around it.
                adView.SetMinimumHeight(adView.AdSize.Height);
                adView.Visibility = ViewStates.Visible;
            }
        }

        public override void OnAdFailedToLoad(int errorCode)
        {           
            base.OnAdFailedToLoad(errorCode);
            if (adView != null)
            {
                // Gone frees the space the banner would take, so a failed load leaves no blank
                // gap.
                adView.Visibility = ViewStates.Gone;
            }
        }
    }

    public class AdmobInterstitialListener : AdListener
    {
        #region Variables
        InterstitialAd interstitialAd = null;
        #endregion

        public AdmobInterstitialListener(InterstitialAd _interstitialAd)
        {
            interstitialAd = _interstitialAd;
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            // Shows the ad as soon as it loads, then stamps the time that LoadFullAd compares
            // against AdRetry.
            interstitialAd.Show();
            NativeHelper.adLoadedTime = DateTime.UtcNow.AddMinutes(330);
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            // A failed load leaves adLoadedTime unchanged, so the next LoadFullAd may request
            // again.
            base.OnAdFailedToLoad(errorCode);
        }
    }

    public class AdmobNativeListener : AdListener
    {
        #region Variables
        NativeExpressAdView adView = null;
        #endregion

        public AdmobNativeListener(NativeExpressAdView _adView)
        {
            adView = _adView;
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            if (adView != null)
            {
                adView.SetMinimumHeight(adView.AdSize.Height);
                // Same visibility handling as AdmobBannerListener, applied to the medium-rectangle
                // view.
                adView.Visibility = ViewStates.Visible;
            }
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            base.OnAdFailedToLoad(errorCode);
            if (adView != null)
            {
                adView.Visibility = ViewStates.Gone;
            }
        }
    }

    #endregion
}
