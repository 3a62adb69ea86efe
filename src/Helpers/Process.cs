/*
 * Dispatches requests, picked by an integer mode, to sync, storage and native actions, and returns
 * each result as a string, mostly JSON. Most state lives in Application.Current.Properties.
 * MainActivity writes device details, tokens and WithUpdate there, MainSync writes server settings
 * and sync dates, and ProcessPushStatus writes WithMode. CallSync reads these keys and returns "1"
 * when a full sync is due, otherwise "0". InitialSync runs MainSync when given "1" and then
 * returns the stored settings; MainSync posts device details to the server and passes the reply to
 * Database.StartSync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CricketApp.Services;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace CricketApp.Helpers
{
    public class Process
    {
        /// <summary>
        /// The token is checked only before and after the call; the work inside Data itself is not
        /// interrupted.
        /// </summary>
        public static string Data(int mode, string data, CancellationToken cts)
        {
            if (cts.IsCancellationRequested)
                cts.ThrowIfCancellationRequested();
            var result = Data(mode, data);
            if (cts.IsCancellationRequested)
                cts.ThrowIfCancellationRequested();
            return result;
        }
        /// <summary>
        /// A mode with no matching branch, or a branch that sets nothing, returns "".
        /// </summary>
        public static string Data(int mode, string data)
        {
            string output = "";

            if (mode == (int)Enums.ProcessMode.CallSync)
            {
                // CheckSync only calls Database.ConfigureSync, which therefore runs before every
                // decision.
                CheckSync();
                // A changed app version or no stored siteUrlValue forces "1", and WithToken is set
                // so that sync also resends the tokens.
                if (Application.Current.Properties.ContainsKey("WithUpdate") || !Application.Current.Properties.ContainsKey("siteUrlValue"))
                {
                    if (Application.Current.Properties.ContainsKey("WithToken"))
                        Application.Current.Properties["WithToken"] = "1";
                    else
                        Application.Current.Properties.Add("WithToken", "1");
                    output = "1";
                }
                else if (Application.Current.Properties.ContainsKey("WithMode"))
                {
                    // Returns "0" while a push value is stored in WithMode; the next InitialSync
                    // removes it.
                    output = "0";
                }
                else
                {
                    // With no stored Localdate, Localtime stays MinValue, the difference is huge
                    // and the result is "1".
                    var Localtime = DateTime.MinValue;
                    if (Application.Current.Properties.ContainsKey("Localdate"))
                    {
                        // Localdate is written in exactly this format; the culture-based Parse is
                        // only a fallback and throws if it fails too.
                        if (!DateTime.TryParseExact(Application.Current.Properties["Localdate"].ToString(), "dd-MM-yyyy HH:mm:ss", null, DateTimeStyles.None, out Localtime))
                        {
                            Localtime = DateTime.Parse(Application.Current.Properties["Localdate"].ToString());
                        }
                    }
                    // SyncTime is scaled by 60 and a 10-minute margin is added, compared in
                    // minutes: SyncTime "2" gives 130, so a last sync 100 minutes ago yields "0"
                    // and one 140 minutes ago yields "1".
                    var syncDifference = Convert.ToInt32(Application.Current.Properties["SyncTime"].ToString()) * 60 + 10;
                    // The current time gets the same 330-minute shift used when Localdate is
                    // stored, so both sides are comparable; Abs also counts a future Localdate as
                    // elapsed time.
                    var timeDifference = Math.Abs((DateTime.UtcNow.AddMinutes(330) - Localtime).TotalMinutes);
                    if (timeDifference < syncDifference)
                        output = "0";
                    else
                        output = "1";
                }
            }
            else if (mode == (int)Enums.ProcessMode.InitialSync)//app load
            {
                // "1" is the CallSync result. MainSync's success flag is ignored, and the stored
                // settings are returned either way.
                if (data == "1")
                    MainSync();
                // Keys missing from Properties leave the matching DataWrapper fields at their
                // defaults.
                var dataSave = new DataWrapper();
                if (Application.Current.Properties.Count > 0)
                {
                    if (Application.Current.Properties.ContainsKey("deviceIdValue"))
                        dataSave.deviceIdValue = Application.Current.Properties["deviceIdValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("platformValue"))
                        dataSave.platformValue = Application.Current.Properties["platformValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("modelValue"))
                        dataSave.modelValue = Application.Current.Properties["modelValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("osVersionValue"))
                        dataSave.osVersionValue = Application.Current.Properties["osVersionValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("appVersionValue"))
                        dataSave.appVersionValue = Application.Current.Properties["appVersionValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("siteUrlValue"))
                        dataSave.siteUrlValue = Application.Current.Properties["siteUrlValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("storeapp_version"))
                        dataSave.storeapp_version = Application.Current.Properties["storeapp_version"].ToString();

                    if (Application.Current.Properties.ContainsKey("scrappingValue"))
                        dataSave.scrappingValue = Application.Current.Properties["scrappingValue"].ToString();

                    if (Application.Current.Properties.ContainsKey("WithMode"))
                        dataSave.CurrentMode = Application.Current.Properties["WithMode"].ToString();

                    // Parsed with int.Parse, so the stored value must be numeric text; MainSync
                    // stores it from the server's Response.
                    if (Application.Current.Properties.ContainsKey("GlobalTimeout"))
                        dataSave.globalTimeout = int.Parse(Application.Current.Properties["GlobalTimeout"].ToString());

                    if (Application.Current.Properties.ContainsKey("GlobalRetry"))
                        dataSave.globalRetry = int.Parse(Application.Current.Properties["GlobalRetry"].ToString());
                    // WithMode is reported once in CurrentMode and then removed, so the next
                    // CallSync goes back to the time check.
                    Application.Current.Properties.Remove("WithMode");
                    output = JsonConvert.SerializeObject(dataSave);
                }
                else
                {
                    Application.Current.Properties.Remove("WithMode");
                    // With no properties at all the output is the JSON form of an empty string
                    // (two quote characters), not an empty output.
                    output = JsonConvert.SerializeObject(string.Empty);
                }
                // Not awaited, so the removal of WithMode and any values MainSync stored are saved
                // in the background.
                Application.Current.SavePropertiesAsync();
            }
            else if (mode == (int)Enums.ProcessMode.Load_Menu)//app load2
            {
                List<CricketMode> cricketModes = Database.CricketModeList();
                List<CricketInfo> cricketInfos = Database.CricketInfoList();
                List<CricketVideo> cricketVideos = Database.CricketVideoList();
                // data is passed through as CurrentMode, next to the three lists read from
                // Database.
                RestMaster restMaster = new RestMaster() { CurrentMode = data, CricketModes = cricketModes, CricketInfos = cricketInfos, CricketVideos = cricketVideos };
                output = JsonConvert.SerializeObject(restMaster);
            }
            else if (mode == (int)Enums.ProcessMode.create_Calendar)//Calendar
            {
                var calendarData = JsonConvert.DeserializeObject<CalendarData>(data);
                NativeHelper.CreateEvent(calendarData.StartDate, calendarData.Title, calendarData.Detail, calendarData.Location);
            }
            else if (mode == (int)Enums.ProcessMode.share)//Share
            {
                var shareData = JsonConvert.DeserializeObject<ShareData>(data);
                NativeHelper.ShareText(shareData);
            }
            else if (mode == (int)Enums.ProcessMode.Toast_MSG)//Toast
            {
                NativeHelper.ShowToast(data);
            }
            else if (mode == (int)Enums.ProcessMode.full_ad)//LoadAd
            {
                NativeHelper.LoadFullAd(data);

            }
            else if (mode == (int)Enums.ProcessMode.check_connection)
            {
                output = JsonConvert.SerializeObject(NativeHelper.HasConnection());
            }
            else if (mode == (int)Enums.ProcessMode.Phone_call)
            {
                NativeHelper.PhoneCall(data);
            }
            else if (mode == (int)Enums.ProcessMode.Local_notification)
            {
                // Schedules a local notification 45 seconds from now, passing data along with
                // fixed text.
                NativeHelper.LocalSchedule(DateTime.Now.AddSeconds(45), data, "This is Test", "", "");
            }
            else if (mode == (int)Enums.ProcessMode.fetch_Notification || mode == (int)Enums.ProcessMode.fetch_recentNotification || mode == (int)Enums.ProcessMode.load_Notification)
            {
                // The mode itself goes to FetchNotification, which picks which notifications to
                // return; a null or empty list becomes the JSON string "No Data Found".
                var list = Database.FetchNotification(mode);
                if (list != null && list.Count > 0)
                    output = JsonConvert.SerializeObject(list);
                else
                    output = JsonConvert.SerializeObject("No Data Found");
            }
            else if (mode == (int)Enums.ProcessMode.save_Notification)
            {
                // Each server record is mapped to the stored shape (Id to _id, img to Image) and
                // saved with its ImagePath; the reply is then the list FetchNotification gives for
                // this mode.
                var dataList = JsonConvert.DeserializeObject<List<AlertAnnouncement_ServerData>>(data);
                foreach (var item in dataList)
                {
                    var notification = new AlertAnnouncementData()
                    {
                        Activated = item.Activated,
                        DateTime = item.DateTime,
                        Deleted = item.Deleted,
                        _id = item.Id,
                        Image = item.img,
                        Message = item.Message,
                        Page = item.Page,
                        PushTime = item.PushTime,
                        Type = item.Type,
                        Url = item.Url,
                        txt = item.txt
                    };
                    Database.SaveNotification(notification, item.ImagePath);
                }
                var list = Database.FetchNotification(mode);
                if (list != null && list.Count > 0)
                    output = JsonConvert.SerializeObject(list);
                else
                    output = JsonConvert.SerializeObject("No Data Found");
            }
            else if (mode == (int)Enums.ProcessMode.Download_data)
            {
                var requestData = JsonConvert.DeserializeObject<HTML_RequestData>(data);
                HTML_RequestData downloadData = new HTML_RequestData();
                // The file name is the URL's last path segment, so ".../scores/today.json" gives
                // "today.json", and a URL ending in "/" gives "".
                var lastElement = requestData.URL.Split('/').LastOrDefault();
                // The reply's URL is the saved file path, or "" when the download failed; Title
                // and Subject are copied unchanged.
                downloadData.URL = ApiPost.DownloadData(requestData.URL, lastElement);
                downloadData.Title = requestData.Title;
                downloadData.Subject = requestData.Subject;
                output = JsonConvert.SerializeObject(downloadData);
            }
            return output;
        }
        /// <summary>
        /// Returns true only when the server replies with Status true and a non-null Response. Any
        /// other reply calls Database.ConfigureSync and returns false, and empty Properties return
        /// false without sending a request.
        /// </summary>
        public static bool MainSync()
        {
            if (Application.Current.Properties.Count > 0)
            {
                // platformValue and deviceIdValue are read without checks;
                // MainActivity.StoreDeviceDetails writes both on every start.
                string type = Application.Current.Properties["platformValue"].ToString();
                // An unknown platform name maps to 0.
                int deviceType = type == "Android" ? (int)Enums.DeviceType.Android : type == "Window" ? (int)Enums.DeviceType.Window : type == "iOS" ? (int)Enums.DeviceType.IOS : type == "Native" ? (int)Enums.DeviceType.Native : 0;
                string deviceId = Application.Current.Properties["deviceIdValue"].ToString();

                // A missing Serverdate leaves MinValue, which means the device has never synced:
                // SyncDate is sent as null and the reply is handled as a first registration.
                var SyncDate = DateTime.MinValue;
                if (Application.Current.Properties.ContainsKey("Serverdate"))
                {
                    if (!DateTime.TryParseExact(Application.Current.Properties["Serverdate"].ToString(), "dd-MM-yyyy HH:mm:ss", null, DateTimeStyles.None, out SyncDate))
                        SyncDate = DateTime.Parse(Application.Current.Properties["Serverdate"].ToString());
                }

                string token = null;
                string GCMtoken = null;
                // Tokens are sent only when WithToken is "1", and the flag is removed here, so
                // they go with this one request.
                if (Application.Current.Properties.ContainsKey("WithToken") && Application.Current.Properties["WithToken"].ToString() == "1")
                {
                    token = Application.Current.Properties.ContainsKey("RegistrationToken") ? Application.Current.Properties["RegistrationToken"].ToString() : string.Empty;
                    GCMtoken = Application.Current.Properties.ContainsKey("APNSDeviceToken") ? Application.Current.Properties["APNSDeviceToken"].ToString() : string.Empty;
                    Application.Current.Properties.Remove("WithToken");
                }
                string version = Application.Current.Properties.ContainsKey("appVersionValue") ? Application.Current.Properties["appVersionValue"].ToString() : string.Empty;
                string apiUri = "http://www.cricketapi.example/base/api/cricket";
                var MainWrap = new MainWrapper()
                {
                    DeviceId = deviceId,
                    DeviceType = deviceType,
                    SyncDate = SyncDate == DateTime.MinValue ? (DateTime?)null : SyncDate,
                    IsFCM = true,
                    DeviceVersion = version,
                    DeviceToken = token,
                    GcmToken = GCMtoken,
                    AppId = type
                };
                string postdata = JsonConvert.SerializeObject(MainWrap);
                // Blocks for up to 90 seconds. An "Error" or empty reply leaves responseWrapper
                // null, which leads to the failure branch below.
                string response = ApiPost.PostData(apiUri, "", "", "", "POST", postdata, false, true, 90);
                ResponseWrapper responseWrapper = null;
                var isDirect = false;
                if (!string.IsNullOrEmpty(response) && response != "Error")
                {
                    responseWrapper = JsonConvert.DeserializeObject<ResponseWrapper>(response);
                    if (responseWrapper.Response != null)
                    {
                        // On a first registration, StartSync runs on this thread with isDirect
                        // true and finishes before the settings are stored. On later syncs it runs
                        // on a worker thread with isDirect false while this method continues.
                        if (SyncDate == DateTime.MinValue)
                        {
                            isDirect = true;
                            Database.StartSync(deviceId, deviceType, isDirect, responseWrapper, SyncDate);
                        }
                        else
                        {
                            Task.Run(() =>
                            {
                                Database.StartSync(deviceId, deviceType, isDirect, responseWrapper, SyncDate);
                            });
                        }
                    }
                }
                // Status true with Response null is a failure too: the settings below come from
                // Response.
                if (responseWrapper != null && responseWrapper.Status && responseWrapper.Response != null)
                {
                    // Each setting is overwritten with the server's latest value. siteUrlValue,
                    // the base of UpdateToken's request, comes from the wrapper itself; the rest
                    // come from Response.
                    if (Application.Current.Properties.ContainsKey("siteUrlValue"))
                        Application.Current.Properties["siteUrlValue"] = responseWrapper.Url;
                    else
                        Application.Current.Properties.Add("siteUrlValue", responseWrapper.Url);
                    if (Application.Current.Properties.ContainsKey("storeapp_version"))
                        Application.Current.Properties["storeapp_version"] = responseWrapper.Response.AppVersion;
                    else
                        Application.Current.Properties.Add("storeapp_version", responseWrapper.Response.AppVersion);
                    if (Application.Current.Properties.ContainsKey("scrappingValue"))
                        Application.Current.Properties["scrappingValue"] = responseWrapper.Response.Scrapping;
                    else
                        Application.Current.Properties.Add("scrappingValue", responseWrapper.Response.Scrapping);
                    if (Application.Current.Properties.ContainsKey("GlobalTimeout"))
                        Application.Current.Properties["GlobalTimeout"] = responseWrapper.Response.Timeout;
                    else
                        Application.Current.Properties.Add("GlobalTimeout", responseWrapper.Response.Timeout);
                    if (Application.Current.Properties.ContainsKey("GlobalRetry"))
                        Application.Current.Properties["GlobalRetry"] = responseWrapper.Response.Retry;
                    else
                        Application.Current.Properties.Add("GlobalRetry", responseWrapper.Response.Retry);
                    if (Application.Current.Properties.ContainsKey("AdRetry"))
                        Application.Current.Properties["AdRetry"] = responseWrapper.Response.AdRetry;
                    else
                        Application.Current.Properties.Add("AdRetry", responseWrapper.Response.AdRetry);
                    if (Application.Current.Properties.ContainsKey("SyncTime"))
                        Application.Current.Properties["SyncTime"] = responseWrapper.Response.SyncTime;
                    else
                        Application.Current.Properties.Add("SyncTime", responseWrapper.Response.SyncTime);

                    // Server and local sync times are stored here only on first registration; later
                    // syncs record them in StartSync once their fetches are done.
                    if (isDirect)//if new device
                    {
                        if (Application.Current.Properties.ContainsKey("Serverdate"))
                            Application.Current.Properties["Serverdate"] = responseWrapper.ServerDate.ToString("dd-MM-yyyy HH:mm:ss");
                        else
                            Application.Current.Properties.Add("Serverdate", responseWrapper.ServerDate.ToString("dd-MM-yyyy HH:mm:ss"));

                        // Localdate gets UtcNow shifted by 330 minutes, in the format CallSync
                        // parses, which restarts its SyncTime countdown.
                        if (Application.Current.Properties.ContainsKey("Localdate"))
                            Application.Current.Properties["Localdate"] = DateTime.UtcNow.AddMinutes(330).ToString("dd-MM-yyyy HH:mm:ss");
                        else
                            Application.Current.Properties.Add("Localdate", DateTime.UtcNow.AddMinutes(330).ToString("dd-MM-yyyy HH:mm:ss"));
                    }
                    return true;
                }
                else
                {
                    // Nothing is saved here; InitialSync saves the properties after this returns.
                    Database.ConfigureSync();//if issue in response
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool CheckSync()
        {
            Database.ConfigureSync();
            return true;
        }
        /// <summary>
        /// Does nothing until a sync has stored siteUrlValue and deviceIdValue, and ignores the
        /// reply from the post.
        /// </summary>
        public static void UpdateToken(string deviceToken)
        {
            int globalTimeout = 90;
            if (Application.Current.Properties.ContainsKey("siteUrlValue") && Application.Current.Properties.ContainsKey("deviceIdValue"))
            {
                string uniqueId = Application.Current.Properties["deviceIdValue"].ToString();
                if (Application.Current.Properties.ContainsKey("GlobalTimeout"))
                    globalTimeout = int.Parse(Application.Current.Properties["GlobalTimeout"].ToString());
                string platform = "";
                if (Application.Current.Properties.ContainsKey("platformValue"))
                    platform = Application.Current.Properties["platformValue"].ToString();
                int deviceType = platform == "Android" ? (int)Enums.DeviceType.Android : platform == "Window" ? (int)Enums.DeviceType.Window : platform == "iOS" ? (int)Enums.DeviceType.IOS : platform == "Native" ? (int)Enums.DeviceType.Native : 0;
                var postData = JsonConvert.SerializeObject(new MainWrapper() { DeviceId = uniqueId, DeviceToken = deviceToken, DeviceType = deviceType });
                // This is plain concatenation, so siteUrlValue must end with a path separator for
                // "updatetoken" to become its own segment.
                var postUrl = Application.Current.Properties["siteUrlValue"].ToString() + "updatetoken";
                ApiPost.PostData(postUrl, "", "", "", "POST", postData, false, true, globalTimeout);
            }
        }
        /// <summary>
        /// Stores number as WithMode, which makes CallSync return "0" until the next InitialSync
        /// reports and removes it; the save is not awaited.
        /// </summary>
        public static void ProcessPushStatus(string number)
        {
            if (Application.Current.Properties.ContainsKey("WithMode"))
                Application.Current.Properties["WithMode"] = number;
            else
                Application.Current.Properties.Add("WithMode", number);
            Application.Current.SavePropertiesAsync();
        }
        public static void ProcessPushRedirect()
        {
            NativeHelper.PushAsync();
        }
    }
}
