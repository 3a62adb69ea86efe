/*
 * Covers the notification services: pushes and token refreshes sent with the device's push and
 * token commands, and the local reminder that js 7# schedules. The checks read the notification,
 * alarm and activity lines the device prints, the stored preferences and the server's log.
 */
using System.Linq;
using Xunit;

namespace CricketApp.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void PushMessagesNotifyByTheirKeys()
        {
            // Eight pushes give six notifications. The two with neither title nor msg post none,
            // and a missing title or msg shows as empty on its side of the slash. The pnrnumber of
            // each push that does notify here appears in its tap intent's extras.
            var output = Phone.Run(Phone.NewDataDir(), string.Join("\n",
                "push title=Hi;msg=Hello",
                "push pnrnumber=123;pnreminder=1;title=T;msg=M",
                "push pnrnumber=124;pnrtime=10:00;pnrstatus=CNF;title=Status;msg=Confirmed",
                "push pnrnumber=125",
                "push pnrnumber=126;pnrtime=10:00",
                "push msg=only",
                "push pnrnumber=127;pnreminder=1;msg=Untitled",
                "push pnrnumber=128;pnrtime=10:00;pnrstatus=CNF;title=Status"));

            var notifications = output.Split('\n').Where(l => l.StartsWith("notification")).ToArray();
            Assert.Equal(new[]
            {
                "notification 0: Hi / Hello (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True}})",
                "notification 0: T / M (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True, pnrnumber=123}})",
                "notification 0: Status / Confirmed (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True, pnrnumber=124}})",
                "notification 0:  / only (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True}})",
                "notification 0:  / Untitled (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True, pnrnumber=127}})",
                "notification 0: Status /  (tap opens {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True, pnrnumber=128}})"
            }, notifications);
        }

        [Fact]
        public void ARefreshedTokenIsStoredSubscribedAndSentToTheServer()
        {
            using (var server = new Server(Server.Data()))
            {
                var dataDir = Phone.NewDataDir();

                // js 0#1 registers the device first, so the server knows it when the refreshed
                // token arrives. The token command stores NEW as the firebase token before the
                // refresh runs.
                var output = Phone.Run(dataDir, "js -1#\njs 0#1\ntoken NEW", server);

                Assert.Contains("topic subscribed: global\ntopic subscribed: LikeCricketDroid", output);
                var preferences = Phone.Preferences(dataDir);
                Assert.Equal("NEW", (string)preferences["RegistrationToken"]);
                Assert.Equal("1", (string)preferences["WithToken"]);
                Assert.Contains($"updatetoken {preferences["deviceIdValue"]}: NEW", server.Output());
            }
        }

        [Fact]
        public void ALocalNotificationComes45SecondsLater()
        {
            // wait 44 stops a second short of the reminder's 45 seconds, so no notification may
            // come before the screen echo; wait 2 then passes it. Unlike the pushed ones, this
            // intent has no ClearTop flag.
            var output = Phone.Run(Phone.NewDataDir(), "js 7#Reminder\nwait 44\nscreen\nwait 2");

            Assert.DoesNotContain("notification", output.Substring(0, output.IndexOf("> screen")));
            Assert.Contains("notification 0: Reminder / This is Test (tap opens {component=CricketApp.Droid.MainActivity extras={check=True}})", output);
        }

        [Fact]
        public void TappingTheAlarmsNotificationLaunchesTheAppFromANotification()
        {
            var dataDir = Phone.NewDataDir();

            // Forty-six seconds passes the reminder. The tap opens it: the alarm reaches
            // AlarmListener with the fixed message, the main activity starts, and WithMode is left
            // at 1.
            var output = Phone.Run(dataDir, "js 7#Reminder\nwait 46\ntap");

            Assert.Contains("alarm fired: {component=CricketApp.Helpers.AlarmListener extras={message=This is Test, title=Reminder}}", output);
            Assert.Contains("activity started: {component=CricketApp.Droid.MainActivity extras={check=True}}", output);
            Assert.Equal("1", (string)Phone.Preferences(dataDir)["WithMode"]);
        }
    }
}
