/*
 * Does the app's HTTP work with blocking calls. PostData runs RequestPost on a task and waits up
 * to a timeout. GetImageData and DownloadData fetch a URL and return a data URI or a saved file
 * path. Failures come back as values rather than exceptions: "Error" from the post methods and an
 * empty string from the downloads.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.IO;

namespace CricketApp.Helpers
{
    public class ApiPost
    {
        /// <summary>
        /// Returns the response body, "" for a non-success status, or "Error" when the request
        /// fails or doesn't finish within timeout seconds; the calling thread blocks for that long
        /// at most.
        /// </summary>
        public static string PostData(string url, string referer, string host, string origin, string method, string postData, bool isGzip, bool isJson, int timeout)
        {
            string pageContent = "";
            var cts = new CancellationTokenSource();
            // The token is passed both as the task's state, where the body reads it, and as the
            // task's cancellation token.
            Task t = Task.Factory.StartNew((stateObject) =>
            {
                CancellationToken token = (CancellationToken)stateObject;
                try
                {
                    pageContent = RequestPost(url, referer, host, origin, method, postData, isGzip, isJson, timeout, token).Result;
                    if (token.IsCancellationRequested)
                        token.ThrowIfCancellationRequested();
                }
                catch (OperationCanceledException)
                {
                }
            },
                cts.Token, cts.Token);
            // If the task isn't done in time (for example after 90 seconds), the token is
            // cancelled so the pending PostAsync stops, and "Error" is returned without reading
            // pageContent.
            if (t.Wait(TimeSpan.FromSeconds(timeout)))
            {
                return pageContent;
            }
            cts.Cancel(true);
            return "Error";
        }

        /// <summary>
        /// The same timeout in seconds is also set on the HttpClient, so either limit can end the
        /// request.
        /// </summary>
        public static async Task<string> RequestPost(string url, string referer, string host, string origin, string method, string postData, bool isGzip, bool isJson, int timeout, CancellationToken token)
        {
            string pageContent = "";
            try
            {
                // With isGzip the handler decompresses gzip and deflate bodies, matching the
                // Accept-Encoding header added below.
                using var httpClient = new HttpClient(new HttpClientHandler() { AutomaticDecompression = isGzip ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None });
                httpClient.DefaultRequestHeaders.Add("method", method);
                if (!string.IsNullOrEmpty(host))
                    httpClient.DefaultRequestHeaders.Host = host;
                if (!string.IsNullOrEmpty(origin))
                    httpClient.DefaultRequestHeaders.Add("Origin", origin);
                httpClient.DefaultRequestHeaders.Add("User-Agent",
                    "Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/43.0.2357.130 Safari/537.36");
                if (isGzip)
                    httpClient.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate, sdch");
                if (!string.IsNullOrEmpty(referer))
                    httpClient.DefaultRequestHeaders.Referrer = new Uri(referer);
                // timeout is in seconds; 90 becomes 90000 milliseconds.
                httpClient.Timeout = TimeSpan.FromMilliseconds(timeout * 1000);
                string mediaType = "application/x-www-form-urlencoded";
                // isJson only chooses the content type; the body is UTF-8 in both cases.
                if (isJson)
                    mediaType = "application/json";
                var content = new StringContent(postData, Encoding.UTF8, mediaType);
                using var response = await httpClient.PostAsync(url, content,token).ConfigureAwait(false);
                // A non-success status leaves pageContent as "" rather than "Error", so callers
                // can see two forms of failure.
                if (response.IsSuccessStatusCode)
                {
                    pageContent = await response.Content.ReadAsStringAsync();
                }
            }
            catch (WebException ex)
            {
                WebResponse webResponse = ex.Response;
                if (webResponse != null)
                {
                    using (var stream = webResponse.GetResponseStream())
                    {
                        var reader = new StreamReader(stream).ReadToEnd();
                    }
                }
                pageContent = "Error";
            }
            catch (Exception)
            {
                // Any other failure, including cancellation triggered by PostData, becomes
                // "Error".
                pageContent = "Error";
            }
            return pageContent;
        }
        /// <summary>
        /// Downloads the bytes and returns them as a base64 data URI with a JPEG media type, or ""
        /// on any failure; blocks until the download ends.
        /// </summary>
        public static string GetImageData(string url, string fileName)
        {
            try
            {
                using HttpClient client = new HttpClient();
                var data = client.GetByteArrayAsync(url).Result;
                return "data:image/jpeg;base64," + Convert.ToBase64String(data);
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Saves the downloaded text under fileName and returns the saved path, or "" on any
        /// failure.
        /// </summary>
        public static string DownloadData(string url, string fileName)
        {
            try
            {
                using HttpClient client = new HttpClient();
                var data = client.GetStringAsync(url).Result;
                return NativeHelper.SaveText(fileName, data);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
