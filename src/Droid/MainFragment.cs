/*
 * Shows the home screen. On its first creation it inflates the main layout, writes the stored app
 * version into the activity's versionTitle, binds the web view with no URL and loads a banner ad.
 * Later calls return the cached view.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using CricketApp.Helpers;
using Android.Webkit;
using System.Net.Http;

namespace CricketApp.Droid
{
    public class MainFragment : Fragment
    {
        private View view;
        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
        }
        public static Fragment newInstance(Bundle bundle)
        {
            MainFragment fragment = new MainFragment();
            // MainActivity passes null, so Arguments stays unset in that case.
            if (bundle != null)
                fragment.Arguments = bundle;
            return fragment;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (view == null)
            {
                view = inflater.Inflate(Resource.Layout.Main_App, container, false);
                TextView versionTitle = MainActivity.Current.FindViewById<TextView>(Resource.Id.versionTitle);
                if (Helpers.Application.Current.Properties.ContainsKey("appVersionValue"))
                {
                    // versionTitle belongs to the activity layout, not this fragment's view. With
                    // version "2.3" stored it shows "Ver:2.3"; with no stored version it is left
                    // unchanged.
                    versionTitle.Text = "Ver:" + Helpers.Application.Current.Properties["appVersionValue"].ToString();
                }
                NativeHelper.BindWebView(view, null);
                NativeHelper.LoadBannerAd(view);
            }
            return view;
        }
    }
}
