// Stand-in for Mono.Android's smaller namespaces that the app calls: Android.OS, Android.Provider,
// Android.Preferences, Android.Net, Android.Text, Android.Graphics, Android.Media, Android.Manifest
// and Android.Resource.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Runtime;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal int Count => values.Count;

        public void PutString(string key, string value)
        {
            Put(key, value);
        }

        public string GetString(string key)
        {
            return Get(key) as string;
        }

        internal void Put(string key, object value)
        {
            values[key] = value;
        }

        internal object Get(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", values.Select(v => v.Key + "=" + (v.Value is string[] list ? "[" + string.Join(", ", list) + "]" : v.Value))) + "}";
        }
    }

    /// <summary>
    /// Model, SdkInt and Release are fixed here, where Android reports the running device's values.
    /// </summary>
    public static class Build
    {
        public const string Model = "Device Stand-in";

        public static class VERSION
        {
            public const BuildVersionCodes SdkInt = BuildVersionCodes.NMr1;
            public const string Release = "7.1.1";
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        NMr1 = 25
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime()
        {
            return DeviceHost.Clock;
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(DeviceHost.DataDir, "sdcard"));
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The resolver is ignored and the value is read from the device's kept state under the
            /// same name, not from the settings provider.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return DeviceHost.GetState(name);
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return new SharedPreferences(DeviceHost.PackageName + "_preferences");
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public string Scheme => text.Contains(':') ? text.Substring(0, text.IndexOf(':')) : null;

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public static class Html
    {
        /// <summary>
        /// Styled text from HTML; this device keeps the text and drops the styles.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            // Tags are deleted outright, so a <br> or a paragraph leaves no line break as it would
            // on Android; "a<br>b" gives "ab".
            return new Spanned(WebUtility.HtmlDecode(Regex.Replace(source ?? "", "<[^>]*>", "")));
        }

        sealed class Spanned : Java.Lang.Object, ISpanned
        {
            readonly string text;

            public Spanned(string text)
            {
                this.text = text;
            }

            public override string ToString()
            {
                return text;
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        Color(int argb)
        {
            this.argb = argb;
        }

        public static Color ParseColor(string colorString)
        {
            // Only hex digits are accepted, with or without '#'; Android also takes color names
            // such as "red", which throw FormatException here.
            var rgb = int.Parse(colorString.TrimStart('#'), System.Globalization.NumberStyles.HexNumber);
            return new Color(colorString.Length == 7 ? rgb | unchecked((int)0xff000000) : rgb);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(unchecked((int)0xff000000) | red << 16 | green << 8 | blue);
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + argb.ToString("x8");
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null where the id names no drawable or mipmap, as on Android.
        /// </summary>
        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            return (DeviceHost.ResourceName("Drawable", id) ?? DeviceHost.ResourceName("Mipmap", id)) == null ? null : new Bitmap();
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}
