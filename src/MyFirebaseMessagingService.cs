/*
 * Handles Firebase events in two services. The messaging service turns an incoming data message
 * into a system notification that opens MainActivity, and it passes a pnrnumber extra when the
 * message has one. The instance ID service runs on a token refresh. It writes the token and a
 * WithToken flag into Application.Current.Properties, subscribes to fixed topics, saves the
 * properties to preferences and then passes the token to Process.UpdateToken.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using CricketApp.Droid;
using Firebase.Iid;
using Firebase.Messaging;
using Newtonsoft.Json;
using System;

[Service]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
public class MyFirebaseMessagingService : FirebaseMessagingService
{
    // Only Data is read. A message whose data has none of the keys checked here produces no
    // notification.
    public override void OnMessageReceived(RemoteMessage msg)
    {
        // A pnrnumber key with a null value fails this test and falls to the title/msg branch
        // below, so it notifies without a pnrnumber extra.
        if (msg.Data.ContainsKey("pnrnumber") && msg.Data["pnrnumber"] != null)
        {
            //Pnr Reminder
            if (msg.Data.ContainsKey("pnreminder"))
            {
                // A missing or null title or msg becomes an empty string rather than stopping the
                // notification.
                string title = msg.Data.ContainsKey("title") && msg.Data["title"] != null ? msg.Data["title"].ToString() : string.Empty;
                string body = msg.Data.ContainsKey("msg") && msg.Data["msg"] != null ? msg.Data["msg"].ToString() : string.Empty;

                this.SendNotification(title, body, msg.Data["pnrnumber"].ToString());

                return;
            }
            //Pnr Status
            if (!msg.Data.ContainsKey("pnrtime") && !msg.Data.ContainsKey("pnrstatus"))
            {
                return;
            } //Pnr Status
            // A status notification needs both pnrtime and pnrstatus. With only pnrstatus the
            // method ends here without notifying, and with only pnrtime it returns below.
            if (msg.Data.ContainsKey("pnrtime"))
            {
                if (msg.Data.ContainsKey("pnrstatus"))
                {
                    string title = msg.Data.ContainsKey("title") && msg.Data["title"] != null ? msg.Data["title"].ToString() : string.Empty;
                    string body = msg.Data.ContainsKey("msg") && msg.Data["msg"] != null ? msg.Data["msg"].ToString() : string.Empty;

                    this.SendNotification(title, body, msg.Data["pnrnumber"].ToString());

                    return;
                }
                return;
            }
        }//Notification
        else if (msg.Data.ContainsKey("title") || msg.Data.ContainsKey("msg"))
        {
            string title = msg.Data.ContainsKey("title") && msg.Data["title"] != null ? msg.Data["title"].ToString() : string.Empty;
            string body = msg.Data.ContainsKey("msg") && msg.Data["msg"] != null ? msg.Data["msg"].ToString() : string.Empty;

            this.SendNotification(title, body, string.Empty);
            return;
        }
    }

    void SendNotification(string title, string message, string pnrnumber)
    {
        var intent = new Intent(this, typeof(MainActivity));
        intent.PutExtra("check", true);
        if (!string.IsNullOrEmpty(pnrnumber))
        {
            intent.PutExtra("pnrnumber", pnrnumber);
        }

        // Clears activities above an existing MainActivity in the task rather than stacking
        // another one on top.
        intent.AddFlags(ActivityFlags.ClearTop);

        // Request code 0 with OneShot: the pending intent can be sent once, and every notification
        // here uses the same request code, so UpdateCurrent puts this message's extras in it.
        var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

        var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

        var notificationBuilder = new Notification.Builder(this)
                                               .SetSmallIcon(Resource.Drawable.icon)
                                               .SetLargeIcon(BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.android_logo))
                                               .SetContentTitle(title)
                                               .SetContentText(message)
                                               .SetDefaults(NotificationDefaults.All)
                                               .SetAutoCancel(true)
                                               .SetContentIntent(pendingIntent);

        var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

        // Notification id 0 is used for every message, so each new notification replaces the one
        // still shown instead of adding another.
        notificationManager.Notify(0, notificationBuilder.Build());
    }
}


[Service]
[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
public class MyFirebaseInstanceIdService : FirebaseInstanceIdService
{
    // Topics the device joins on each token refresh.
    static readonly string[] TOPICS = { "global", "LikeCricketDroid" };
    public override void OnTokenRefresh()
    {
        var refreshedToken = FirebaseInstanceId.Instance.Token;

        StoreRegistrationToken(refreshedToken);
        SubscribeTopics(refreshedToken);
        // Must follow StoreRegistrationToken, or the new token and WithToken flag would not be
        // written to preferences.
        CricketApp.Helpers.Application.Current.SavePropertiesAsync();
        // Runs after the save, so preferences already hold the new token when it is passed on.
        CricketApp.Helpers.Process.UpdateToken(refreshedToken);
    }

    // Sets RegistrationToken to the token and WithToken to "1", adding either key when absent. The
    // values are strings, matching what the Application constructor loads.
    void StoreRegistrationToken(string token)
    {
        if (CricketApp.Helpers.Application.Current.Properties.ContainsKey("RegistrationToken"))
        {
            CricketApp.Helpers.Application.Current.Properties["RegistrationToken"] = token;
        }
        else
        {
            CricketApp.Helpers.Application.Current.Properties.Add("RegistrationToken", token);
        }

        if (CricketApp.Helpers.Application.Current.Properties.ContainsKey("WithToken"))
        {
            CricketApp.Helpers.Application.Current.Properties["WithToken"] = "1";
        }
        else
        {
            CricketApp.Helpers.Application.Current.Properties.Add("WithToken", "1");
        }
    }

    // A failure while subscribing is caught and written to the console, so it does not stop
    // OnTokenRefresh from saving and passing on the token.
    void SubscribeTopics(string token)
    {
        try
        {
            foreach (var topic in TOPICS)
            {
                FirebaseMessaging.Instance.SubscribeToTopic(topic);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
        }
    }
}
