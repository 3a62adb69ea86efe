/*
 * Declares the enums and plain data shapes the app passes between its device, sync and page code.
 * None of the types has behaviour of its own. The wrapper classes describe device registration,
 * sync requests and the server's reply, whose Response carries a CricketData of counters and
 * timing settings. RestMaster groups lists of the SQLite row types from Cricket.cs with the
 * server's current mode and date. The remaining classes carry share, calendar, alarm, location and
 * table-name data.
 */
using System;
using System.Collections.Generic;

namespace CricketApp.Services
{
    /// <summary>
    /// Serves only as a container, so the enums are referred to as Enums.AppType and the like.
    /// </summary>
    public class Enums
    {
        public enum AppType
        {
            Bhajan = 1,
            Rail = 2,
            Rhymes = 3,
            DMRC = 4,
            Recipe = 5,
            PackingList = 6,
            LikeCricket = 7,
            KeyBhajan = 8
        }
        /// <summary>
        /// MainWrapper and RequestWrapper keep DeviceType as an int, so a cast is needed. An unset
        /// int is 0, which reads as All.
        /// </summary>
        public enum DeviceType
        {
            All = 0,
            Native = 1,
            IOS = 2,
            Window = 3,
            Android = 4
        }
        /// <summary>
        /// Values are not contiguous: -1, 0 to 10, 92 to 97 and 100. Casting an int from a gap,
        /// such as 50, gives an unnamed ProcessMode value that matches no member.
        /// </summary>
        public enum ProcessMode
        {
            CallSync = -1,
            InitialSync = 0,
            Toast_MSG = 1,
            share = 2,
            create_Calendar = 3,
            alarm = 4,
            open_Browser = 5,
            full_ad = 6,
            Local_notification = 7,
            Hide_Loader = 8,
            kill_Task = 9,
            Load_Menu = 10,
            Phone_call = 92,
            fetch_Notification = 93,
            save_Notification = 94,
            fetch_recentNotification = 95,
            Download_data = 96,
            load_Notification = 97,
            check_connection = 100
        }
        /// <summary>
        /// Starts at 1, so an unset ShareData.Type of 0 matches no option.
        /// </summary>
        public enum ShareOptions
        {
            Email = 1,
            Whatsapp = 2,
            SMS = 3
        }
    }

    /// <summary>
    /// IsFCM and SyncDate are nullable and can be left out. Counter is a plain int that defaults to
    /// 0.
    /// </summary>
    public class MainWrapper
    {
        public string AppId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceToken { get; set; }
        public string DeviceInfo { get; set; }
        public string DeviceVersion { get; set; }
        public string DeviceZone { get; set; }
        public string GcmToken { get; set; }
        public int DeviceType { get; set; }
        public bool? IsFCM { get; set; }
        public DateTime? SyncDate { get; set; }
        public int Counter { get; set; }
    }
    public class RequestWrapper
    {
        public string DeviceId { get; set; }
        public int DeviceType { get; set; }
        /// <summary>
        /// Nullable here, unlike MainWrapper.Counter, so a missing counter can be told apart from
        /// 0.
        /// </summary>
        public int? Counter { get; set; }
        public DateTime? SyncDate { get; set; }
    }

    public class ResponseWrapper
    {
        public string Url { get; set; }
        public DateTime ServerDate { get; set; }
        public string DeviceId { get; set; }
        public bool Status { get; set; }
        public CricketData Response { get; set; }
    }

    public class CricketData
    {
        public string AppVersion { get; set; }
        /// <summary>
        /// The three counters are strings, while the timing values below are ints.
        /// </summary>
        public string ModeCounter { get; set; }
        public string InfoCounter { get; set; }
        public string VideoCounter { get; set; }
        public string Scrapping { get; set; }
        /// <summary>
        /// TimeOut and Timeout are separate properties that differ only in letter case, and each
        /// holds its own value.
        /// </summary>
        public int TimeOut { get; set; }
        public int SyncTime { get; set; }
        public int Timeout { get; set; }
        public int Retry { get; set; }
        public int AdRetry { get; set; }
    }

    public class DataWrapper
    {
        public string deviceIdValue { get; set; }
        public string platformValue { get; set; }
        public string modelValue { get; set; }
        public string osVersionValue { get; set; }
        public string appVersionValue { get; set; }
        public string siteUrlValue { get; set; }
        public string storeapp_version { get; set; }
        public string scrappingValue { get; set; }
        public string Serverdate { get; set; }
        public string CurrentMode { get; set; }
        public int globalTimeout { get; set; }
        public int globalRetry { get; set; }
    }

    public class vmResponse
    {
        public string Message { get; set; }
        public bool Status { get; set; }
    }



    public class ShareData
    {
        public string Message { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public int Type { get; set; }
    }

    public class HTML_RequestData
    {
        public string URL { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public bool isIRCTC { get; set; }
    }

    /// <summary>
    /// Times and dates are all strings, so parsing is left to whoever reads them.
    /// </summary>
    public class alarm
    {
        public long id { get; set; }
        public string sourcetime { get; set; }
        public string destinationtime { get; set; }
        public string alarmpnr { get; set; }
        public string from_station { get; set; }
        public string to_station { get; set; }
        public string train_date { get; set; }
        public string from_station_code { get; set; }
        public string to_station_code { get; set; }
        public string train_name { get; set; }
        public string train_number { get; set; }
        public string alarm_time { get; set; }
    }

    public class RestTable
    {
        public string name { get; set; }
    }
    /// <summary>
    /// Its two properties match the type and name columns of SQLite's built-in sqlite_master schema
    /// table, so rows from that table can map onto this class.
    /// </summary>
    public class sqlite_master
    {
        public string type { get; set; }
        public string name { get; set; }
    }
    /// <summary>
    /// Page requests that JavaScriptListener handles itself; their numbers are ones ProcessMode
    /// does not use.
    /// </summary>
    public enum CS2JS
    {
        Exit = 101,
        PNRComplete = 102,
        Cancel = 103
    }
    /// <summary>
    /// StartDate is not nullable, so if left unset it is DateTime.MinValue.
    /// </summary>
    public class CalendarData
    {
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Location { get; set; }
    }
    /// <summary>
    /// Unlike CricketMode, it has no ModeId and uses bool for Activated and Deleted.
    /// </summary>
    public class RestCricketMode
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Activated { get; set; }
        public bool Deleted { get; set; }
    }
    public class RestCricketInfo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string ImagePath { get; set; }
        public string ImageUrl { get; set; }
        public long Mode { get; set; }
        public long Sequence { get; set; }
        public bool IsRedirect { get; set; }
        public bool ShowImage { get; set; }
        public bool Activated { get; set; }
        public bool Deleted { get; set; }
    }
    /// <summary>
    /// Has no Activated or Deleted, and PublishDate is a DateTime where CricketVideo keeps a
    /// string.
    /// </summary>
    public class RestCricketVideo
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string URL { get; set; }
        public string Duration { get; set; }
        public string ImageURL { get; set; }
        public string VideoURL { get; set; }
        public DateTime PublishDate { get; set; }
        public bool Status { get; set; }
    }
    /// <summary>
    /// Its lists hold the SQLite row types, not the Rest types above, so their flags are long
    /// values.
    /// </summary>
    public class RestMaster
    {
        public List<CricketMode> CricketModes { get; set; }
        public List<CricketInfo> CricketInfos { get; set; }
        public List<CricketVideo> CricketVideos { get; set; }
        public string CurrentMode { get; set; }
        public DateTime ServerDate { get; set; }
        public bool Success { get; set; }
        public string Msg { get; set; }
    }
    public class GeoLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Provider { get; set; }
    }
}
