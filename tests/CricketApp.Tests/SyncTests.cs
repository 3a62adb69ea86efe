/*
 * Runs the device several times on one data directory against a Server. The tests check the sync
 * decision from js -1#, the registration, and the modes, infos and videos that js 10# hands to the
 * page. The server's log, read with Output, shows what the app asked for. Restarting a Server on
 * the same Dir keeps the devices it registered.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CricketApp.Tests
{
    public class SyncTests
    {
        [Fact]
        public void TheSyncDecisionFollowsUpdatesTheSiteUrlAndSyncTime()
        {
            var dataDir = Phone.NewDataDir();
            using (var server = new Server(Server.Data()))
            {
                // On a fresh directory the check answers 1 and the load syncs. A second launch
                // right after answers 0.
                Assert.Equal("1", Phone.Answers(Phone.Run(dataDir, "js -1#\njs 0#1", server), -1).Single());
                Assert.Equal("0", Phone.Answers(Phone.Run(dataDir, "js -1#", server), -1).Single());

                // Localdate is set to UTC plus 330 minutes, less 131, which puts it 131 minutes
                // back on that clock. That is just over two hours, past the SyncTime of 2 in
                // Server.Data(), so the check answers 1 again.
                Phone.SetPreference(dataDir, "Localdate", DateTime.UtcNow.AddMinutes(330 - 131).ToString("dd-MM-yyyy HH:mm:ss"));
                Assert.Equal("1", Phone.Answers(Phone.Run(dataDir, "js -1#", server), -1).Single());

                // With Localdate reset to now, the answer of 1 comes from appVersionValue 0.9
                // differing from the server's AppVersion 1.0.
                Phone.SetPreference(dataDir, "Localdate", DateTime.UtcNow.AddMinutes(330).ToString("dd-MM-yyyy HH:mm:ss"));
                Phone.SetPreference(dataDir, "appVersionValue", "0.9");
                Assert.Equal("1", Phone.Answers(Phone.Run(dataDir, "js -1#", server), -1).Single());
            }
        }

        [Fact]
        public void AppLoadRegistersTheDeviceAndSyncsTheStore()
        {
            var dataDir = Phone.NewDataDir();
            using (var server = new Server(Server.Data()))
            {
                var output = Phone.Run(dataDir, "js -1#\njs 0#1\nwait 2\njs 10#", server);

                var wrapper = JObject.Parse(Phone.Answers(output, 0).Single());
                // The server builds Url from the request's Host. Through the proxy that is the
                // app's own host, not the loopback address.
                Assert.Equal("http://www.cricketapi.example/base/api/", (string)wrapper["siteUrlValue"]);
                Assert.Equal(10, (int)wrapper["globalTimeout"]);
                var master = JObject.Parse(Phone.Answers(output, 10).Single());
                Assert.Equal(new[] { "Live", "News" }, master["CricketModes"].Select(m => (string)m["Name"]));
                var deviceId = (string)Phone.Preferences(dataDir)["deviceIdValue"];
                var token = (string)Phone.Preferences(dataDir)["RegistrationToken"];
                Assert.Contains($"register {deviceId} (new): type 4, version 1.0, token {token}", server.Output());
                // The app's first sync sends this date, and both modes changed after it.
                Assert.Contains($"modes {deviceId}: 2 rows changed since 2026-01-01T00:00:00", server.Output());

                var relaunch = Phone.Run(dataDir, "js -1#\njs 0#0", server);
                Assert.Equal("http://www.cricketapi.example/base/api/", (string)JObject.Parse(Phone.Answers(relaunch, 0).Single())["siteUrlValue"]);
                // Output holds every line since the server started. A single register line
                // therefore means the relaunch with js 0#0 did not register again.
                Assert.Single(server.Output().Split('\n'), l => l.StartsWith("register"));
            }
        }

        [Fact]
        public void ARowDeactivatedOnTheServerLeavesTheStoreOnTheNextSync()
        {
            var dataDir = Phone.NewDataDir();
            var data = Server.Data();
            string serverDir;
            using (var server = new Server(data))
            {
                Phone.Run(dataDir, "js -1#\njs 0#1", server);
                serverDir = server.Dir;
            }
            // Changed is set a minute ahead of the local clock, later than any sync date the first
            // run could have sent, so the restarted server sends the row again. The restarted
            // server also finds the registration in the same Dir, hence (known).
            data["Modes"][1]["Activated"] = false;
            data["Modes"][1]["Changed"] = DateTime.Now.AddMinutes(1).ToString("s");
            using (var server = new Server(data, serverDir))
            {
                var output = Phone.Run(dataDir, "js 0#1\njs 10#", server);

                var master = JObject.Parse(Phone.Answers(output, 10).Single());
                Assert.Equal(new[] { "Live" }, master["CricketModes"].Select(m => (string)m["Name"]));
                Assert.Contains("(known)", server.Output());
            }
        }

        [Fact]
        public void AppLoadStillAnswersWhenTheServerIsUnreachable()
        {
            // The answer still carries the device's own values, but with no site URL.
            var output = Phone.Run(Phone.NewDataDir(), "js -1#\njs 0#1");

            var wrapper = JObject.Parse(Phone.Answers(output, 0).Single());
            Assert.Null((string)wrapper["siteUrlValue"]);
            Assert.Equal("Android", (string)wrapper["platformValue"]);
        }

        [Fact]
        public void AppLoadStillAnswersWhenTheServerSendsNoSettings()
        {
            var data = Server.Data();
            // Without Settings the server answers with a null Response, and the site URL stays
            // unset.
            data.Remove("Settings");
            using (var server = new Server(data))
            {
                var output = Phone.Run(Phone.NewDataDir(), "js -1#\njs 0#1", server);

                Assert.Null((string)JObject.Parse(Phone.Answers(output, 0).Single())["siteUrlValue"]);
            }
        }

        [Fact]
        public void TheMenuHandsOnTheStoredModesInfosAndVideosWithTheCurrentMode()
        {
            using (var server = new Server(Server.Data()))
            {
                var output = Phone.Run(Phone.NewDataDir(), "js -1#\njs 0#1\njs 10#7", server);

                var master = JObject.Parse(Phone.Answers(output, 10).Single());
                // The argument of 10# comes back as CurrentMode. PublishDate comes back day first
                // rather than in the server's ISO form.
                Assert.Equal("7", (string)master["CurrentMode"]);
                Assert.Equal(2, master["CricketModes"].Count());
                Assert.Equal("http://www.cricketapi.example/scores.html", (string)master["CricketInfos"].Single()["Url"]);
                Assert.Equal("01/06/2026 09:00:00", (string)master["CricketVideos"].Single()["PublishDate"]);
            }
        }
    }
}
