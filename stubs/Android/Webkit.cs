// Stand-in for Mono.Android's Android.Webkit: a WebView that records what it shows, keeps its
// JavaScript interfaces for the page's calls and prints the scripts the app evaluates.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress)
        {
        }
    }

    public sealed class WebSettings : Java.Lang.Object
    {
        public enum PluginState
        {
            On,
            OnDemand,
            Off
        }

        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public int TextZoom { get; set; } = 100;
        public bool AppCacheEnabled { get; private set; }
        public PluginState Plugins { get; private set; }

        public void SetAppCacheEnabled(bool flag)
        {
            AppCacheEnabled = flag;
        }

        public void SetPluginState(PluginState state)
        {
            Plugins = state;
        }
    }

    public class WebView : ViewGroup
    {
        const string AssetRoot = "file:///android_asset/";
        WebViewClient client;
        WebChromeClient chromeClient;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public int Progress { get; private set; }
        public int InitialScale { get; private set; }
        internal Dictionary<string, Java.Lang.Object> Interfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            chromeClient = client;
        }

        public void SetInitialScale(int scaleInPercent)
        {
            InitialScale = scaleInPercent;
        }

        public bool ZoomIn()
        {
            // Raises text zoom by 25 on each call with no upper limit and always reports success,
            // where Android zooms the page scale and returns false when the zoom cannot change.
            Settings.TextZoom += 25;
            return true;
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string name)
        {
            Interfaces[name] = obj;
        }

        public void LoadUrl(string url)
        {
            var missing = url.StartsWith(AssetRoot) && !File.Exists(DeviceHost.AppFile("Assets", url.Substring(AssetRoot.Length)));
            Load(url, url + (missing ? " (not found)" : ""));
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            Load("data:" + mimeType + "," + data, data);
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Load(baseUrl, data);
        }

        void Load(string url, string shown)
        {
            Url = url;
            Progress = 10;
            DeviceHost.Print("web view loads " + shown);
            DeviceHost.Post(() =>
            {
                Progress = 100;
                chromeClient?.OnProgressChanged(this, Progress);
                client?.OnPageFinished(this, url);
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            DeviceHost.Print("script: " + script);
            // The callback gets null at once, where Android calls it later on the UI thread with
            // the script's result as a JSON string.
            resultCallback?.OnReceiveValue(null);
        }
    }
}
