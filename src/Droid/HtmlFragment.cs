/*
 * Shows one web page full screen. newInstance packs the request (title and URL) into the fragment.
 * On its first creation, OnCreateView makes the toolbar the activity's action bar with an up
 * arrow, shows the activity's loader, and hands the URL and two ads to NativeHelper.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using CricketApp.Services;
using CricketApp.Helpers;
using Newtonsoft.Json;

namespace CricketApp.Droid
{
    public class HtmlFragment : Fragment
    {
        /// <summary>
        /// Set directly by newInstance, but null after the system recreates the fragment;
        /// OnCreateView then rebuilds it from the JSON in the arguments Bundle.
        /// </summary>
        private HTML_RequestData webData;
        private View view;
        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
        }
        /// <summary>
        /// webData is also kept in the arguments Bundle, so a fragment recreated by the system
        /// reads it back.
        /// </summary>
        public static Fragment newInstance(Bundle bundle, HTML_RequestData data)
        {
            HtmlFragment fragment = new HtmlFragment();
            bundle = bundle ?? new Bundle();
            bundle.PutString("webData", JsonConvert.SerializeObject(data));
            fragment.Arguments = bundle;
            fragment.webData = data;
            return fragment;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            webData = webData ?? JsonConvert.DeserializeObject<HTML_RequestData>(Arguments.GetString("webData"));
            // The inflated view is cached, so a later OnCreateView on the same instance returns it
            // without reloading the page or the ads.
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.Html, container, false);
                // The loader is shown here and hidden by MainActivity.OnOptionsItemSelected when
                // the up arrow pops this fragment.
                MainActivity.Current.FindViewById<Android.Widget.ProgressBar>(Resource.Id.loader).Visibility = ViewStates.Visible;
                var toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                MainActivity.Current.SetSupportActionBar(toolbar);
                MainActivity.Current.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                MainActivity.Current.Title = webData.Title;
                NativeHelper.BindWebView(view, webData.URL);
                NativeHelper.LoadBannerAd(view);
                NativeHelper.LoadNativeAd(view);
            }
            return view;
        }
    }
}
