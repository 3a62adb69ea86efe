/*
 * Drives the page's bridge actions, each chosen by the number before # in a js command. The checks
 * look at the toasts, intents, ads and analytics the device prints, and at the CS2JS answers read
 * back with Phone.Answers. Tests that need the network start a Server. Several of them first send
 * js -1# and js 0#1, the sync check and an app load, which register the device and fetch the
 * server's settings. Each test starts from a new data directory.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CricketApp.Tests
{
    public class PageTests
    {
        [Fact]
        public void AToastShowsTheMessage()
        {
            // The argument is URL-encoded and the toast shows it decoded. The empty answer must be
            // printed on the very next line.
            var output = Phone.Run(Phone.NewDataDir(), "js 1#Hello%20there");

            Assert.Contains("toast: Hello there\nscript: javascript: CS2JS(1,'');", output);
        }

        [Fact]
        public void SharingPicksMailWhatsAppSmsOrAnAddressByType()
        {
            // Types 1 to 4 are mail through a chooser, WhatsApp, SMS and mail to a given address.
            // The expected mail text has the message's HTML tags removed. WhatsApp is not
            // installed on the device, so it gives a toast instead of an intent.
            var output = Phone.Run(Phone.NewDataDir(), string.Join("\n",
                "js 2#{\"Type\":1,\"Subject\":\"Score\",\"Message\":\"<b>India</b> won\"}",
                "js 2#{\"Type\":2,\"Subject\":\"Score\",\"Message\":\"India won\"}",
                "js 2#{\"Type\":3,\"Message\":\"India won\"}",
                "js 2#{\"Type\":4,\"Subject\":\"Score\",\"Message\":\"India won\",\"To\":\"fan@example.com\"}"));

            Assert.Contains("activity started in chooser: {action=android.intent.action.CHOOSER extras={android.intent.extra.INTENT={action=android.intent.action.SEND type=text/html extras={android.intent.extra.SUBJECT=Score, android.intent.extra.TEXT=India won}}, android.intent.extra.TITLE=Email:}}", output);
            Assert.Contains("toast: Whatsapp is not installed on the device", output);
            Assert.Contains("activity started in messaging: {action=android.intent.action.SENDTO data=smsto: extras={sms_body=India won}}", output);
            Assert.Contains("android.intent.extra.EMAIL=[fan@example.com]}}, android.intent.extra.TITLE=Share:}}", output);
        }

        [Fact]
        public void ACalendarEventStartsAtTheDateGiven()
        {
            var output = Phone.Run(Phone.NewDataDir(), "js 3#{\"StartDate\":\"2026-12-20T18:30:00\",\"Title\":\"Final\",\"Detail\":\"India v Australia\",\"Location\":\"Mumbai\"}");

            // The DateTime's kind is unspecified, so DateTimeOffset uses the local offset. The
            // expected milliseconds are therefore those of 18:30 in the test machine's zone, and
            // dtend adds 3600000 ms, one hour.
            var start = new DateTimeOffset(new DateTime(2026, 12, 20, 18, 30, 0)).ToUnixTimeMilliseconds();
            Assert.Contains($"activity started in calendar: {{action=android.intent.action.EDIT type=vnd.android.cursor.item/event extras={{dtstart={start}, dtend={start + 3600000}, title=Final", output);
            Assert.Contains("description=India v Australia, eventLocation=Mumbai}}", output);
        }

        [Fact]
        public void AFullScreenAdIsShownOncePerAdRetryButEveryCallIsLogged()
        {
            using (var server = new Server(Server.Data()))
            {
                // The load stores the settings, including AdRetry 60. Two 6#Scores calls in a row
                // must then show the full-screen ad once but log two select_content events.
                var output = Phone.Run(Phone.NewDataDir(), "js -1#\njs 0#1\njs 6#Scores\njs 6#Scores", server);

                Assert.Single(output.Split('\n'), l => l == "ad shown: interstitial YOUR_INTERSTITIAL_AD_UNIT_ID");
                Assert.Equal(2, output.Split('\n').Count(l => l == "analytics: select_content {content_type=Page, item_id=Scores, item_name=Scores}"));
            }
        }

        [Fact]
        public void APhoneCallOpensTheDialer()
        {
            // The number reaches the dialer unchanged as a tel: URI, including its leading zero.
            var output = Phone.Run(Phone.NewDataDir(), "js 92#02212345678");

            Assert.Contains("activity started in dialer: {action=android.intent.action.DIAL data=tel:02212345678}", output);
        }

        [Fact]
        public void StoredNotificationsComeNewestFirst()
        {
            // The two rows' Ids and push times rise together, so the newest-first order checked
            // here does not show which of them the store sorts by. An empty img is listed with a
            // JSON null Image.
            var output = Phone.Run(Phone.NewDataDir(), "js 93#\n"
                + "js 94#[{\"Id\":1,\"Message\":\"Toss\",\"PushTime\":\"2026-12-14 09:00\",\"img\":\"\"},{\"Id\":2,\"Message\":\"Result\",\"PushTime\":\"2026-12-14 18:00\",\"img\":\"\"}]\n"
                + "js 95#\njs 97#");

            Assert.Equal("\"No Data Found\"", Phone.Answers(output, 93).Single());
            Assert.Equal(new[] { "Result", "Toss" }, JArray.Parse(Phone.Answers(output, 95).Single()).Select(n => (string)n["Message"]));
            var listed = JArray.Parse(Phone.Answers(output, 97).Single());
            Assert.Equal(new long[] { 2, 1 }, listed.Select(n => (long)n["_id"]));
            Assert.All(listed, n => Assert.Equal(JTokenType.Null, n["Image"].Type));
        }

        [Fact]
        public void SavedNotificationsCarryTheirImageAndAreNotSavedTwice()
        {
            using (var server = new Server(Server.Data()))
            {
                var dataDir = Phone.NewDataDir();
                // Toss's img is fetched through the server from its files folder. It comes back,
                // as first[1] after the newer Result, as a base64 data URI of the four bytes
                // Server writes. Sending Id 7 again with another message leaves the two stored
                // rows as they were.
                var output = Phone.Run(dataDir, "js -1#\n"
                    + "js 94#[{\"Id\":7,\"Message\":\"Toss\",\"PushTime\":\"1\",\"img\":\"http://www.cricketapi.example/logo.png\",\"ImagePath\":\"http://www.cricketapi.example/\"},{\"Id\":8,\"Message\":\"Result\",\"PushTime\":\"2\"}]\n"
                    + "js 94#[{\"Id\":7,\"Message\":\"Changed\",\"PushTime\":\"3\"}]", server);

                var first = JArray.Parse(Phone.Answers(output, 94)[0]);
                Assert.Equal(new[] { "Result", "Toss" }, first.Select(n => (string)n["Message"]));
                Assert.Equal("data:image/jpeg;base64," + Convert.ToBase64String(new byte[] { 137, 80, 78, 71 }), (string)first[1]["Img"]);
                Assert.Equal(new[] { "Result", "Toss" }, JArray.Parse(Phone.Answers(output, 94)[1]).Select(n => (string)n["Message"]));
            }
        }

        [Fact]
        public void ADownloadIsSavedOnceUnderItsNameAndItsPathAnswered()
        {
            using (var server = new Server(Server.Data()))
            {
                var dataDir = Phone.NewDataDir();
                var request = "js 96#{\"URL\":\"http://www.cricketapi.example/notes.txt\",\"Title\":\"Notes\"}";

                // The same download asked for twice answers the same path in the data directory,
                // named after the URL's last segment. A file the server lacks gets a 404 and an
                // empty URL in the answer.
                var output = Phone.Run(dataDir, request + "\n" + request + "\njs 96#{\"URL\":\"http://www.cricketapi.example/gone.txt\"}", server);

                var path = Path.Combine(dataDir, "notes.txt");
                var answers = Phone.Answers(output, 96);
                Assert.Equal(new[] { path, path, "" }, answers.Select(a => (string)JObject.Parse(a)["URL"]));
                Assert.Equal("Toss at nine.", File.ReadAllText(path));
            }
        }

        [Fact]
        public void TheConnectionCheckAnswersFalseWithoutANetwork()
        {
            // No server is given, so the app's proxy leads to a closed port.
            Assert.Equal("false", Phone.Answers(Phone.Run(Phone.NewDataDir(), "js 100#"), 100).Single());
        }

        [Fact]
        public void ExitOpensThePageWithATitleElseTheStore()
        {
            // The screen checks look only at output from the screen echo onward. The store intent
            // comes from the second 101 call and is checked against the whole output.
            var output = Phone.Run(Phone.NewDataDir(), "js 101#{\"URL\":\"http://www.cricketapi.example/scores.html\",\"Title\":\"Scores\"}\nscreen\njs 101#{\"URL\":\"\"}");

            var screen = output.Substring(output.IndexOf("> screen"));
            Assert.Contains("title: Scores\naction bar: toolbar with up arrow", screen);
            Assert.Contains("view webView WebView Visible shows http://www.cricketapi.example/scores.html", screen);
            Assert.Contains("view loader ProgressBar Visible", screen);
            Assert.Contains("view ad_native LinearLayout Visible\nview - NativeExpressAdView Visible", screen);
            Assert.Contains("ad shown: medium rectangle YOUR_NATIVE_AD_UNIT_ID", output);
            Assert.Contains("activity started in browser: {action=android.intent.action.VIEW data=http://play.google.com/store/apps/details?id=com.renmeria.likecricket}", output);
        }

        [Fact]
        public void CancelDropsTheRunningCallsAnswerAndPnrCompleteDoesNothing()
        {
            using (var server = new Server(Server.Data()))
            {
                // 0#1 and 103# share one js line, so the cancel is invoked straight after the
                // load, before the device settles, and the load's answer must never be printed.
                // Ending with the echoed 102 command shows that 102 printed nothing.
                var output = Phone.Run(Phone.NewDataDir(), "js -1#\njs 0#1 | 103#\njs 102#", server);

                Assert.Empty(Phone.Answers(output, 0));
                Assert.EndsWith("> js 102#\n", output);
            }
        }

        [Fact]
        public void TheUpArrowGoesBackFromAPageAndHidesTheLoaderButNotFurther()
        {
            // Both screens must show the main page with the loader hidden. The first home goes
            // back from the opened page, and the second leaves the main page in place.
            var output = Phone.Run(Phone.NewDataDir(), "js 101#{\"URL\":\"http://www.cricketapi.example/scores.html\",\"Title\":\"Scores\"}\nhome\nscreen\nhome\nscreen");

            var screens = output.Split("> screen").Skip(1).ToArray();
            foreach (var screen in screens)
            {
                Assert.DoesNotContain("scores.html", screen);
                Assert.Contains("view webView WebView Visible shows file:///android_asset/www/index.html", screen);
                Assert.Contains("view loader ProgressBar Gone", screen);
            }
        }
    }
}
