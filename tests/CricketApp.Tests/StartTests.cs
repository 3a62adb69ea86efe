/*
 * Checks what a launch does: the first launch's screen and stored device details, and a launch
 * from tapping a pushed notification.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CricketApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstLaunchShowsTheMainPageAndStoresTheDevice()
        {
            var dataDir = Phone.NewDataDir();

            var output = Phone.Run(dataDir, "screen");

            Assert.Contains("firebase started: YOUR_FIREBASE_APP_ID", output);
            Assert.Contains("web view loads file:///android_asset/www/index.html\n", output);
            Assert.Contains("ad shown: banner YOUR_BANNER_AD_UNIT_ID", output);
            Assert.Contains("window: status bar #ff5363fe, navigation bar #ff5363fe", output);
            Assert.Contains("view versionTitle TextView Visible \"Ver:1.0\"", output);
            Assert.Contains("view my_web_frame FrameLayout Visible", output);
            Assert.Contains("view myprogressBar1 ProgressBar Gone", output);
            Assert.Contains("view bg_logo1 ImageView Gone", output);
            Assert.Contains("view label_app_text TextView Gone", output);
            // device.json in the data directory holds the values the device reports. The stored id
            // and token must equal its android_id and firebase_token.
            var preferences = Phone.Preferences(dataDir);
            var device = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "device.json")));
            Assert.Equal((string)device["android_id"], (string)preferences["deviceIdValue"]);
            Assert.Equal("Android", (string)preferences["platformValue"]);
            Assert.Equal("Device Stand-in", (string)preferences["modelValue"]);
            Assert.Equal("7.1.1", (string)preferences["osVersionValue"]);
            Assert.Equal("1.0", (string)preferences["appVersionValue"]);
            Assert.Equal((string)device["firebase_token"], (string)preferences["RegistrationToken"]);
            Assert.Equal("1", (string)preferences["WithToken"]);
        }

        [Fact]
        public void ALaunchFromANotificationHandsItsPnrnumberToThePageOnce()
        {
            var dataDir = Phone.NewDataDir();

            // Of the two pnrnumber pushes, the tap opens the later one, 123. Only the first js 0#0
            // after that launch gets 123 as CurrentMode, and the second gets none. The last tap
            // opens a push that has no pnrnumber.
            var output = Phone.Run(dataDir, "push pnrnumber=122;pnreminder=1;title=T;msg=M\npush pnrnumber=123;pnreminder=1;title=T;msg=M\ntap\njs 0#0\njs 0#0\npush title=Hi\ntap");

            Assert.Contains("activity started: {component=CricketApp.Droid.MainActivity flags=ClearTop extras={check=True, pnrnumber=123}}", output);
            var answers = Phone.Answers(output, 0);
            Assert.Equal("123", (string)JObject.Parse(answers[0])["CurrentMode"]);
            Assert.Null((string)JObject.Parse(answers[1])["CurrentMode"]);
            Assert.Equal("1", (string)Phone.Preferences(dataDir)["WithMode"]);
        }
    }
}
