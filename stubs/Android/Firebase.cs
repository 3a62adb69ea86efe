// Stand-in for the Firebase bindings (Firebase, .Analytics, .Crash, .Iid, .Messaging): the app is
// started, given an instance token that the device keeps (and changes with its `token` command),
// and its analytics events and topic subscriptions are printed.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Firebase
{
    public sealed class FirebaseOptions : Java.Lang.Object
    {
        public string ApplicationId { get; private set; }
        public string ApiKey { get; private set; }
        public string GcmSenderId { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly FirebaseOptions options = new FirebaseOptions();

            public Builder SetApplicationId(string applicationId)
            {
                options.ApplicationId = applicationId;
                return this;
            }

            public Builder SetApiKey(string apiKey)
            {
                options.ApiKey = apiKey;
                return this;
            }

            public Builder SetGcmSenderId(string gcmSenderId)
            {
                options.GcmSenderId = gcmSenderId;
                return this;
            }

            public FirebaseOptions Build()
            {
                return options;
            }
        }
    }

    public sealed class FirebaseApp : Java.Lang.Object
    {
        static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

        FirebaseApp(FirebaseOptions options)
        {
            Options = options;
        }

        public FirebaseOptions Options { get; }

        public static IList<FirebaseApp> GetApps(Context context)
        {
            lock (apps)
                return apps.ToList();
        }

        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            var app = new FirebaseApp(options);
            // Every call adds another app, a second default app included, where Firebase throws
            // IllegalStateException for an app name already in use.
            lock (apps)
                apps.Add(app);
            if (DeviceHost.GetState("firebase_token") == null)
                DeviceHost.SetState("firebase_token", Guid.NewGuid().ToString("N"));
            DeviceHost.Print("firebase started: " + options.ApplicationId);
            return app;
        }

        public string GetToken(bool forceRefresh)
        {
            return Iid.FirebaseInstanceId.Instance.Token;
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        /// <summary>
        /// A new instance per call, where Firebase hands back one shared instance.
        /// </summary>
        public static FirebaseAnalytics GetInstance(Context context)
        {
            return new FirebaseAnalytics();
        }

        public void LogEvent(string name, Bundle parameters)
        {
            // Events are only printed with the bundle's text, never sent anywhere.
            DeviceHost.Print("analytics: " + name + " " + parameters);
        }
    }
}

namespace Firebase.Crash
{
    public sealed class FirebaseCrash : Java.Lang.Object
    {
        public static FirebaseCrash GetInstance(FirebaseApp app)
        {
            return new FirebaseCrash();
        }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token => DeviceHost.GetState("firebase_token");
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class RemoteMessage : Java.Lang.Object
    {
        internal RemoteMessage(IDictionary<string, string> data)
        {
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public void SubscribeToTopic(string topic)
        {
            DeviceHost.Print("topic subscribed: " + topic);
        }
    }
}
