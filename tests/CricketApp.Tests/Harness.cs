/*
 * Runs the device and the content server from the stubs folder as separate dotnet processes and
 * turns what they print into values the tests can check. Phone.Run gives one launch its commands
 * on standard input and returns its whole output. A Server keeps reading its process's lines on a
 * background thread into a shared list, which WaitFor and Output block on. The device reaches a
 * server only through the HTTP_PROXY that Run points at the server's port, so proxied requests
 * still name the app's own host. Tests run one at a time, so no two launches or servers overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CricketApp.Tests
{
    /// <summary>
    /// Runs the device as the README does, one process a launch, and reads what it printed.
    /// </summary>
    static class Phone
    {
        public static string NewDataDir()
        {
            return Directory.CreateTempSubdirectory("cricket-phone-").FullName;
        }

        /// <summary>
        /// Launches the app on dataDir, gives it the commands and returns all it printed. Without a
        /// server the app's address leads to a closed port.
        /// </summary>
        public static string Run(string dataDir, string commands, Server server = null)
        {
            var start = Start("Device", dataDir);
            // Without a server the proxy is port 1 on loopback, a closed port, so every request
            // the app makes fails to connect. With a server, its requests go there instead.
            start.Environment["HTTP_PROXY"] = "http://127.0.0.1:" + (server?.Port ?? 1);
            // Drops the lowercase spelling and both exemption lists inherited from the test run,
            // leaving HTTP_PROXY as the only proxy setting the device gets.
            foreach (var name in new[] { "http_proxy", "NO_PROXY", "no_proxy" })
                start.Environment.Remove(name);
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(commands + "\nquit\n");
                process.StandardInput.Close();
                // The whole output is read before WaitForExit, because waiting first could block
                // if the device fills the output pipe while nothing reads it.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public static ProcessStartInfo Start(string project, params string[] args)
        {
            // Swaps the test project's path segment for the stub project's inside the build output
            // directory, so the same bin subfolders are used under stubs/Device or
            // stubs/CricketServer. That project must already be built there.
            var dir = AppContext.BaseDirectory.Replace(Path.Combine("tests", "CricketApp.Tests"), Path.Combine("stubs", project));
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(dir, project + ".dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            return start;
        }

        /// <summary>
        /// The app's answers to the page for one mode, URL-decoded, in order.
        /// </summary>
        public static List<string> Answers(string output, int mode)
        {
            // Multiline makes ^ and $ match at each line, so every match is one whole line. The
            // greedy group runs to the last quote before ');'. For mode 93 the pattern begins
            // CS2JS\(93,' and a line ending CS2JS(93,'%22x%22'); gives "x". UrlDecode also turns +
            // into a space.
            return Regex.Matches(output, @"^script: javascript: CS2JS\(" + mode + @",'(.*)'\);$", RegexOptions.Multiline)
                .Select(m => WebUtility.UrlDecode(m.Groups[1].Value)).ToList();
        }

        public static JObject Preferences(string dataDir)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "shared_prefs", "cricketapp.droid_preferences.json")));
        }

        public static void SetPreference(string dataDir, string key, string value)
        {
            var preferences = Preferences(dataDir);
            preferences[key] = value;
            File.WriteAllText(Path.Combine(dataDir, "shared_prefs", "cricketapp.droid_preferences.json"), preferences.ToString());
        }
    }

    /// <summary>
    /// The server replacement on a free loopback port, with a data file of the tests' own.
    /// </summary>
    sealed class Server : IDisposable
    {
        readonly Process process;
        readonly List<string> lines = new List<string>();

        /// <summary>
        /// Starts the server on the data, in dir when it is given again: a restart.
        /// </summary>
        public Server(JObject data, string dir = null)
        {
            // Passing the Dir of an earlier server keeps its data.devices.json, where the server
            // records registered devices, so a restart still knows them. The data file and the
            // files are written afresh either way.
            Dir = dir = dir ?? Directory.CreateTempSubdirectory("cricket-server-").FullName;
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            File.WriteAllText(Path.Combine(dir, "files", "notes.txt"), "Toss at nine.");
            File.WriteAllBytes(Path.Combine(dir, "files", "logo.png"), new byte[] { 137, 80, 78, 71 });
            File.WriteAllText(Path.Combine(dir, "data.json"), data.ToString());
            process = Process.Start(Phone.Start("CricketServer", Path.Combine(dir, "data.json"), "--urls", "http://127.0.0.1:0"));
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    lock (lines)
                    {
                        lines.Add(line);
                        Monitor.PulseAll(lines);
                    }
                }
            }) { IsBackground = true }.Start();
            // Port 0 above lets the system choose the port. In the printed address the scheme's
            // colon is followed by slashes, so the first colon followed by digits is the port's:
            // an address ending in :51234 gives 51234.
            Port = int.Parse(Regex.Match(WaitFor("listening on"), @":(\d+)").Groups[1].Value);
        }

        public int Port { get; }
        public string Dir { get; }

        public static JObject Data()
        {
            return JObject.Parse(@"{
                'Settings': { 'AppVersion': '1.0', 'Scrapping': '0', 'Timeout': 10, 'SyncTime': 2, 'Retry': 3, 'AdRetry': 60 },
                'ModeCounter': 'modes', 'InfoCounter': 'infos', 'VideoCounter': 'videos', 'Files': 'files',
                'Modes': [
                    { 'Id': 1, 'Name': 'Live', 'Activated': true, 'Deleted': false, 'Changed': '2026-06-01T10:00:00' },
                    { 'Id': 2, 'Name': 'News', 'Activated': true, 'Deleted': false, 'Changed': '2026-06-01T10:00:00' } ],
                'Infos': [
                    { 'Id': 11, 'Name': 'Scores', 'Url': 'http://www.cricketapi.example/scores.html', 'Mode': 1, 'Sequence': 1, 'Activated': true, 'Deleted': false, 'Changed': '2026-06-01T10:00:00' } ],
                'Videos': [
                    { 'Id': 31, 'Name': 'Highlights', 'Title': 'Final', 'PublishDate': '2026-06-01T09:00:00', 'Status': true, 'Changed': '2026-06-01T10:00:00' } ]
            }");
        }

        /// <summary>
        /// All the server has printed so far: a request of the tests' own is served last.
        /// </summary>
        public string Output()
        {
            // The count is taken first so that a marker line from an earlier call cannot end this
            // wait. The server prints each request's line before answering it, and lines reach the
            // list in printed order. Once the marker's line is read, every earlier request's line
            // is therefore in the list. The marker gets a 404, which GetAsync does not throw on.
            int count;
            lock (lines)
                count = lines.Count;
            new HttpClient().GetAsync("http://127.0.0.1:" + Port + "/end-of-output").Wait();
            WaitFor("get /end-of-output", count);
            lock (lines)
                return string.Join("\n", lines);
        }

        /// <summary>
        /// Monitor.Wait releases the lock while it sleeps so the reader thread can add lines. Going
        /// 30 seconds without any new line fails the test. Returns the first matching line at or
        /// after index from.
        /// </summary>
        string WaitFor(string text, int from = 0)
        {
            lock (lines)
            {
                while (!lines.Skip(from).Any(l => l.StartsWith(text)))
                    Assert.True(Monitor.Wait(lines, TimeSpan.FromSeconds(30)), "the server did not print " + text);
                return lines.Skip(from).First(l => l.StartsWith(text));
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }
}
