// Stand-in for Google Mobile Ads (Android.Gms.Ads): every request loads a blank ad at once and
// tells the ad's listener; what is shown is printed.
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.Gms.Ads
{
    public sealed class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize("banner", 320, 50);
        public static readonly AdSize MediumRectangle = new AdSize("medium rectangle", 300, 250);
        readonly string name;

        AdSize(string name, int width, int height)
        {
            this.name = name;
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public override string ToString()
        {
            return name;
        }
    }

    public sealed class AdRequest : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }
    }

    public class BaseAdView : ViewGroup
    {
        public BaseAdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// The request is ignored and nothing is fetched: the ad always loads, OnAdLoaded is posted
        /// to the main thread, and OnAdFailedToLoad is never called, unlike the real SDK, where a
        /// load can fail.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            DeviceHost.Post(() =>
            {
                DeviceHost.Print("ad shown: " + AdSize + " " + AdUnitId);
                AdListener?.OnAdLoaded();
            });
        }
    }

    public class AdView : BaseAdView
    {
        public AdView(Context context) : base(context)
        {
        }
    }

    public class NativeExpressAdView : BaseAdView
    {
        public NativeExpressAdView(Context context) : base(context)
        {
        }
    }

    public sealed class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
            DeviceHost.Post(() => AdListener?.OnAdLoaded());
        }

        /// <summary>
        /// Shows a loaded ad once; a shown ad must be loaded again.
        /// </summary>
        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            DeviceHost.Print("ad shown: interstitial " + AdUnitId);
        }
    }
}
