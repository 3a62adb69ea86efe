/*
 * Keeps the app's default shared preferences in memory as a string-keyed dictionary. The
 * constructor copies every stored entry into Properties. Callers then edit Properties and call
 * SavePropertiesAsync, which rewrites storage from it. The Firebase token service reaches the
 * shared instance through Current.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace CricketApp.Helpers
{
    public class Application
    {
        public static Application Current { get; set; }

        public IDictionary<string, object> Properties { get; set; }

        public Application()
        {
            // Uses MainActivity.Current as the context, so that activity must already be set when
            // an Application is built.
            IDictionary<string, object> stored = PreferenceManager.GetDefaultSharedPreferences(CricketApp.Droid.MainActivity.Current).All;

            Properties = new Dictionary<string, object>();

            if (stored != null && stored.Count > 0)
            {
                foreach (var item in stored)
                {
                    // Every value is kept in its ToString form, so a stored boolean true comes
                    // back as the string True and is written back as a string on save.
                    Properties.Add(item.Key, item.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Runs synchronously despite its name. Storage is cleared first, so it holds exactly the
        /// keys in Properties.
        /// </summary>
        public void SavePropertiesAsync()
        {
            if (Properties != null)
            {
                ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(CricketApp.Droid.MainActivity.Current).Edit();
                editor.Clear();

                foreach (var item in Properties)
                {
                    editor.PutString(item.Key, item.Value.ToString());
                }
                // Flag keys dropped from Properties are removed from storage.
                if (!Properties.ContainsKey("WithMode"))
                {
                    editor.Remove("WithMode");
                }
                if (!Properties.ContainsKey("WithToken"))
                {
                    editor.Remove("WithToken");
                }
                if (!Properties.ContainsKey("WithUpdate"))
                {
                    editor.Remove("WithUpdate");
                }
                editor.Apply();
                editor.Commit();
            }
        }
    }
}
