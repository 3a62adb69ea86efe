/*
 * Keeps a local SQLite store of cricket modes, info links, videos and alert notifications in step
 * with a remote API. Every member is static and shares one lazily opened connection and one lock
 * object; public methods take that lock before touching the connection. StartSync is the main
 * path: it clears or creates tables, adds missing columns, posts the device details to up to three
 * endpoints, and then upserts or deletes rows from each JSON list through the Save and Delete
 * helpers. The list and notification methods read the same tables back for the app, and the delete
 * methods remove rows one at a time or in bulk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using CricketApp.Services;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Threading;
using CricketApp.Helpers;

namespace CricketApp.Helpers
{
    public class Database
    {
        /// <summary>
        /// The single lock guarding both opening the connection and every read and write. C# locks
        /// are re-entrant on the same thread, so StartSync can hold it and still call the getter,
        /// AddColumn and the Save methods, which lock it again without blocking.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Null until the db getter or GetConnection first runs.
        /// </summary>
        static SQLiteConnection _db;

        /// <summary>
        /// Opens the connection lazily on first use, under the lock so only one is opened.
        /// </summary>
        private static SQLiteConnection db
        {
            get
            {
                lock (locker)
                {
                    if (_db == null)
                    {
                        GetConnection();
                    }
                }
                return _db;
            }
            set { _db = value; }
        }

        /// <summary>
        /// Replaces the connection; the lock object stays the same.
        /// </summary>
        public static void GetConnection()
        {
            // Called by the db getter while it holds locker, so the getter cannot open two
            // connections at once. The file name is passed with false to the native helper to get
            // the full local path.
            _db = new SQLiteConnection(NativeHelper.GetLocalFilePath("CricketData.sqlite", false), true);
        }

        public static void StartSync(string DeviceId, int DeviceType, bool IsDirect, ResponseWrapper response, DateTime SyncDate)
        {
            if (db != null)
            {
                lock (locker)
                {
                    // Reads the table names from SQLite's schema catalogue; the later checks
                    // compare names case-insensitively against this snapshot.
                    var dbschema = db.Table<sqlite_master>().Where(x => x.type.ToLower() == "table").ToList();
                    // If the database has no tables yet, this whole block is skipped, so neither
                    // clearing nor creating happens here.
                    if (dbschema != null && dbschema.Count > 0)
                    {
                        // Only these two tables are emptied on a full sync; CricketVideo and
                        // AlertAnnouncementData keep their rows.
                        string[] cleaners = { "CricketMode", "CricketInfo" };
                        // Each name here has a matching CREATE statement below; a name with no
                        // branch would be ignored.
                        string[] creators = { "CricketMode", "CricketInfo", "CricketVideo", "AlertAnnouncementData" };

                        // A SyncDate of DateTime.MinValue marks a full sync: local modes and info
                        // are cleared so the server lists fully replace them.
                        if (SyncDate == DateTime.MinValue)
                        {
                            foreach (string item in cleaners)
                            {
                                if (dbschema.Where(x => x.name.ToLower() == item.ToLower()).FirstOrDefault() != null)
                                {
                                    var query = string.Format("delete from {0}", item);
                                    db.Execute(query);
                                }
                            }
                        }

                        foreach (string createitem in creators)
                        {
                            if (dbschema.Where(x => x.name.ToLower() == createitem.ToLower()).FirstOrDefault() == null)
                            {
                                string query = null;
                                if (createitem == "CricketMode")
                                {
                                    query = "CREATE TABLE CricketMode (Id INTEGER PRIMARY KEY AUTOINCREMENT, ModeId TEXT, Name TEXT, Activated INTEGER, Deleted INTEGER)";
                                    db.Execute(query);
                                }
                                else if (createitem == "CricketInfo")
                                {
                                    query = "CREATE TABLE CricketInfo (Id INTEGER PRIMARY KEY AUTOINCREMENT, InfoId TEXT, Name TEXT, Url TEXT, ImagePath TEXT, ImageUrl TEXT, Mode INTEGER, Sequence INTEGER, IsRedirect INTEGER, ShowImage INTEGER, Activated INTEGER, Deleted INTEGER)";
                                    db.Execute(query);
                                }
                                else if (createitem == "CricketVideo")
                                {
                                    query = "CREATE TABLE CricketVideo (Id INTEGER PRIMARY KEY AUTOINCREMENT, VideoId TEXT, Name TEXT, Title TEXT, Content TEXT, URL TEXT, Duration TEXT, ImageURL TEXT, VideoURL TEXT, PublishDate TEXT, " +
                                        "Status INTEGER)";
                                    db.Execute(query);
                                }
                                else if (createitem == "AlertAnnouncementData")
                                {
                                    // The UNIQUE ON CONFLICT REPLACE on _id makes a second insert
                                    // with the same _id overwrite the older row instead of
                                    // failing.
                                    query = "CREATE TABLE AlertAnnouncementData (Id INTEGER PRIMARY KEY AUTOINCREMENT, Activated INTEGER, DateTime TEXT, Deleted INTEGER," +
                                        " _id INTEGER UNIQUE ON CONFLICT REPLACE, Image TEXT, Message TEXT, Page TEXT, PushTime TEXT, Type TEXT, Url TEXT, txt TEXT)";
                                    db.Execute(query);
                                }
                            }
                        }
                    }

                    // The CricketVideo CREATE above has no Activated or Deleted column, so both
                    // are added here as integers defaulting to 0. AddColumn does nothing if the
                    // column already exists.
                    AddColumn("CricketVideo", "Activated", false);
                    AddColumn("CricketVideo", "Deleted", false);

                    // Any exception from the requests, JSON parsing or saves is caught by the
                    // empty catch below, so the method returns normally and skips the remaining
                    // steps, including the property updates.
                    try
                    {
                        string data = "";
                        string requestdata = "";
                        string posturl = "";
                        string URL = response.Url;

                        RequestWrapper requestmodel = new RequestWrapper();
                        requestmodel.DeviceId = DeviceId;
                        requestmodel.DeviceType = DeviceType;
                        // On a full sync SyncDate is left unset on the request, so the server
                        // receives only the device fields plus whatever the default date
                        // serializes as.
                        if (SyncDate != DateTime.MinValue) requestmodel.SyncDate = SyncDate;

                        requestdata = JsonConvert.SerializeObject(requestmodel);

                        // Each of the three endpoints is called only when its path is not an empty
                        // string; the path is appended to the base URL. All three share the same
                        // request body and timeout.
                        if (response.Response.ModeCounter != "")
                        {
                            posturl = URL + response.Response.ModeCounter;
                            data = ApiPost.PostData(posturl, "", "", "", "POST", requestdata, false, true, response.Response.Timeout);
                            // An empty reply or the literal string "Error" skips this list and
                            // leaves the local table as it was.
                            if (!string.IsNullOrEmpty(data) && data != "Error")
                            {
                                var objModeList = JsonConvert.DeserializeObject<List<RestCricketMode>>(data);
                                foreach (var item in objModeList)
                                {
                                    // For example, a mode with Id 7 and Activated false removes
                                    // the local row whose ModeId is "7". With Activated true and
                                    // Deleted false it is upserted instead.
                                    if (!item.Activated || item.Deleted) { DeleteCricketMode(item.Id); continue; }
                                    SaveCricketMode(item);
                                }
                            }
                        }


                        if (response.Response.InfoCounter != "")
                        {
                            posturl = URL + response.Response.InfoCounter;
                            data = ApiPost.PostData(posturl, "", "", "", "POST", requestdata, false, true, response.Response.Timeout);
                            if (!string.IsNullOrEmpty(data) && data != "Error")
                            {
                                var objInfoList = JsonConvert.DeserializeObject<List<RestCricketInfo>>(data);
                                foreach (var item in objInfoList)
                                {
                                    if (!item.Activated || item.Deleted) { DeleteCricketInfo(item.Id); continue; }
                                    SaveCricketInfo(item);
                                }
                            }
                        }

                        if (response.Response.VideoCounter != "")
                        {
                            posturl = URL + response.Response.VideoCounter;
                            data = ApiPost.PostData(posturl, "", "", "", "POST", requestdata, false, true, response.Response.Timeout);
                            if (!string.IsNullOrEmpty(data) && data != "Error")
                            {
                                var objVideoList = JsonConvert.DeserializeObject<List<RestCricketVideo>>(data);
                                foreach (var item in objVideoList)
                                {
                                    // Videos have no Activated or Deleted flags in the reply; a
                                    // false Status alone removes the local row.
                                    if (!item.Status) { DeleteCricketVideo(item.Id); continue; }
                                    SaveCricketVideo(item);
                                }
                            }
                        }

                        // The "WithUpdate" flag is cleared whenever all three endpoint steps
                        // finish without an exception, whether IsDirect is true or false.
                        Application.Current.Properties.Remove("WithUpdate");
                        // Only a non-direct sync records when it ran: the server's date and the
                        // local time, both as dd-MM-yyyy HH:mm:ss strings.
                        if (!IsDirect)
                        {
                            if (Application.Current.Properties.ContainsKey("Serverdate"))
                            {
                                Application.Current.Properties["Serverdate"] = response.ServerDate.ToString("dd-MM-yyyy HH:mm:ss");
                            }
                            else
                            {
                                Application.Current.Properties.Add("Serverdate", response.ServerDate.ToString("dd-MM-yyyy HH:mm:ss"));
                            }

                            if (Application.Current.Properties.ContainsKey("Localdate"))
                            {
                                // The stored local time is UTC shifted forward by 330 minutes, not
                                // the device's own time zone.
                                Application.Current.Properties["Localdate"] = DateTime.UtcNow.AddMinutes(330).ToString("dd-MM-yyyy HH:mm:ss");
                            }
                            else
                            {
                                Application.Current.Properties.Add("Localdate", DateTime.UtcNow.AddMinutes(330).ToString("dd-MM-yyyy HH:mm:ss"));
                            }

                            // The save is started but not awaited, so it may finish after
                            // StartSync returns.
                            Application.Current.SavePropertiesAsync();
                        }
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// Reading the property opens the connection if none exists; the value itself is discarded.
        /// </summary>
        public static void ConfigureSync()
        {
            var db = Database.db;
        }

        public static List<CricketMode> CricketModeList()
        {
            lock (locker)
            {
                return db.Table<CricketMode>().ToList();
            }
        }

        public static List<CricketInfo> CricketInfoList()
        {
            lock (locker)
            {
                return db.Table<CricketInfo>().ToList();
            }
        }

        /// <summary>
        /// The inner join drops any info row whose Mode has no matching ModeId. M.Name is aliased
        /// to ModeName so it maps onto that property of RestCricketInfo.
        /// </summary>
        public static List<RestCricketInfo> CricketInfoModeList()
        {
            lock (locker)
            {
                return db.Query<RestCricketInfo>("select I.Id,I.Name,I.Url,I.Mode,I.Sequence,I.Activated,I.Deleted, M.Name as ModeName from CricketInfo I join CricketMode M on I.Mode=M.ModeId").ToList();
            }
        }

        public static List<CricketVideo> CricketVideoList()
        {
            lock (locker)
            {
                return db.Table<CricketVideo>().ToList();
            }
        }

        /// <summary>
        /// IsString picks the new column type: text defaulting to '' or int defaulting to 0. Table
        /// and column names are formatted straight into the SQL.
        /// </summary>
        public static void AddColumn(string table, string column, bool IsString)
        {
            lock (locker)
            {
                try
                {
                    bool Find = false;

                    var dbschema = db.Query<RestTable>(string.Format("PRAGMA table_info('{0}')", table));
                    if (dbschema != null && dbschema.Count > 0)
                    {
                        var dbtable = dbschema.Where(x => x.name.ToLower() == column.ToLower()).FirstOrDefault();
                        if (dbtable != null)
                        {
                            Find = true;
                        }
                    }

                    if (!Find && IsString)
                    {
                        var createtable = String.Format("alter table {0} add column {1} text default '';", table, column);
                        db.Execute(createtable);
                    }

                    if (!Find && !IsString)
                    {
                        var createtable = String.Format("alter table {0} add column {1} int default 0;", table, column);
                        db.Execute(createtable);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Upsert keyed on ModeId, the server Id stored as text. The server Id is also written to
        /// the primary key, so the local Id matches the server's.
        /// </summary>
        public static void SaveCricketMode(RestCricketMode obj)
        {
            lock (locker)
            {
                // For example, obj.Id 12 gives modeId "12". A row with ModeId "12" is updated;
                // otherwise a new row with Id 12 is inserted.
                var modeId = obj.Id.ToString();
                bool Find = false;
                var dbtable = db.Table<CricketMode>().Where(x => x.ModeId == modeId).FirstOrDefault();
                if (dbtable != null)
                {
                    Find = true;
                }
                else
                {
                    dbtable = new CricketMode();
                }
                dbtable.Name = obj.Name;
                // Convert.ToInt64 turns the booleans into 1 or 0 to fit the INTEGER columns.
                dbtable.Activated = Convert.ToInt64(obj.Activated);
                dbtable.Deleted = Convert.ToInt64(obj.Deleted);
                dbtable.Id = obj.Id;
                dbtable.ModeId = modeId;

                if (Find)
                { db.Update(dbtable); }
                else { db.Insert(dbtable); }
            }
        }

        /// <summary>
        /// Same upsert pattern as SaveCricketMode, keyed on InfoId, with every field from the
        /// server copied over so an update fully refreshes the row.
        /// </summary>
        public static void SaveCricketInfo(RestCricketInfo obj)
        {
            lock (locker)
            {
                var infoId = obj.Id.ToString();
                bool Find = false;
                var dbtable = db.Table<CricketInfo>().Where(x => x.InfoId == infoId).FirstOrDefault();
                if (dbtable != null)
                {
                    Find = true;
                }
                else
                {
                    dbtable = new CricketInfo();
                }
                dbtable.Name = obj.Name;
                dbtable.Url = obj.Url;
                dbtable.ImagePath = obj.ImagePath;
                dbtable.ImageUrl = obj.ImageUrl;
                dbtable.Mode = obj.Mode;
                dbtable.Sequence = obj.Sequence;
                dbtable.IsRedirect = Convert.ToInt64(obj.IsRedirect);
                dbtable.ShowImage = Convert.ToInt64(obj.ShowImage);
                dbtable.Activated = Convert.ToInt64(obj.Activated);
                dbtable.Deleted = Convert.ToInt64(obj.Deleted);
                dbtable.Id = obj.Id;
                dbtable.InfoId = infoId;

                if (Find)
                { db.Update(dbtable); }
                else { db.Insert(dbtable); }
            }
        }

        /// <summary>
        /// Same upsert pattern, keyed on VideoId. PublishDate is stored as formatted text rather
        /// than a DateTime.
        /// </summary>
        public static void SaveCricketVideo(RestCricketVideo obj)
        {
            lock (locker)
            {
                var videoId = obj.Id.ToString();
                bool Find = false;
                var dbtable = db.Table<CricketVideo>().Where(x => x.VideoId == videoId).FirstOrDefault();
                if (dbtable != null)
                {
                    Find = true;
                }
                else
                {
                    dbtable = new CricketVideo();
                }
                dbtable.Name = obj.Name;
                dbtable.Title = obj.Title;
                dbtable.Content = obj.Content;
                dbtable.URL = obj.URL;
                dbtable.ImageURL = obj.ImageURL;
                dbtable.VideoURL = obj.VideoURL;
                dbtable.Duration = obj.Duration;
                // In a custom .NET format string, '/' and ':' are replaced by the current
                // culture's date and time separators, so the stored text depends on the device
                // culture.
                dbtable.PublishDate = obj.PublishDate.ToString("dd/MM/yyyy HH:mm:ss");
                dbtable.Status = Convert.ToInt64(obj.Status);
                // Activated and Deleted are both derived from Status: true gives 1 and 0, false
                // gives 0 and 1. Because StartSync deletes false-Status videos instead of saving
                // them, rows saved through that path have Activated 1.
                dbtable.Activated = Convert.ToInt64(obj.Status);
                dbtable.Deleted = Convert.ToInt64(!obj.Status);
                dbtable.Id = obj.Id;
                dbtable.VideoId = videoId;

                if (Find)
                { db.Update(dbtable); }
                else { db.Insert(dbtable); }
            }
        }

        /// <summary>
        /// Ids of zero or below are ignored. This method does not take locker itself; when called
        /// from StartSync it runs under the lock StartSync already holds.
        /// </summary>
        public static void DeleteCricketMode(long Id)
        {
            if (Id > 0)
            {
                var modeId = Id.ToString();
                var dbtable = db.Table<CricketMode>().Where(x => x.ModeId == modeId).FirstOrDefault();
                if (dbtable != null)
                {
                    db.Delete(dbtable);
                }
            }
        }

        /// <summary>
        /// Same as DeleteCricketMode, matching on InfoId, the server Id as text; a missing row is a
        /// no-op.
        /// </summary>
        public static void DeleteCricketInfo(long Id)
        {
            if (Id > 0)
            {
                var infoId = Id.ToString();
                var dbtable = db.Table<CricketInfo>().Where(x => x.InfoId == infoId).FirstOrDefault();
                if (dbtable != null)
                {
                    db.Delete(dbtable);
                }
            }
        }

        /// <summary>
        /// Same as DeleteCricketMode, matching on VideoId; a missing row is a no-op.
        /// </summary>
        public static void DeleteCricketVideo(long Id)
        {
            if (Id > 0)
            {
                var videoId = Id.ToString();
                var dbtable = db.Table<CricketVideo>().Where(x => x.VideoId == videoId).FirstOrDefault();
                if (dbtable != null)
                {
                    db.Delete(dbtable);
                }
            }
        }

        /// <summary>
        /// Empties the three content tables in one locked step; notifications in
        /// AlertAnnouncementData are left in place.
        /// </summary>
        public static void DeleteAllData()
        {
            lock (locker)
            {
                db.DeleteAll<CricketMode>();
                db.DeleteAll<CricketInfo>();
                db.DeleteAll<CricketVideo>();
            }
        }

        /// <summary>
        /// Newest PushTime comes first, and ties go to the higher local Id.
        /// </summary>
        public static List<AlertAnnouncementData> FetchNotification(int mode)
        {
            lock (locker)
            {
                // In load_Notification mode only the listed columns are selected. Image, Activated
                // and Deleted are left at their type defaults on the returned objects. Sorting
                // happens in memory after the query.
                if (mode == (int)Enums.ProcessMode.load_Notification)
                    return db.Query<AlertAnnouncementData>("Select Id,DateTime,_id,Message,Page,PushTime,Type,Url,txt from AlertAnnouncementData").OrderByDescending(x => x.PushTime).ThenByDescending(x => x.Id).ToList();
                return db.Table<AlertAnnouncementData>().OrderByDescending(x => x.PushTime).ThenByDescending(x => x.Id).ToList();
            }
        }

        /// <summary>
        /// Inserts a notification only if no row with the same _id exists; an existing one is left
        /// unchanged, so repeat deliveries are ignored.
        /// </summary>
        public static void SaveNotification(AlertAnnouncementData obj, string ImagePath)
        {
            lock (locker)
            {
                var dbtable = db.Table<AlertAnnouncementData>().Where(x => x._id == obj._id).FirstOrDefault();
                if (dbtable == null)
                {
                    if (!string.IsNullOrEmpty(obj.Image))
                    {
                        // Every occurrence of ImagePath is removed from the image URL to form the
                        // relative file path. For example, ImagePath "P" and Image "Px/a.png" give
                        // "x/a.png". Both the full URL and this path are passed to GetImageData,
                        // and its result is stored in Img before the insert.
                        string filepath = obj.Image.Replace(ImagePath, "");
                        obj.Img = ApiPost.GetImageData(obj.Image, filepath);
                    }
                    db.Insert(obj); 
                }
            }
        }

        /// <summary>
        /// Loads all notifications and deletes them one row at a time, without taking locker.
        /// </summary>
        public static void DeleteNotification()
        {
            var data = db.Table<AlertAnnouncementData>().ToList();
            if (data != null)
            {
                foreach (var obj in data)
                {
                    db.Delete(obj);
                }
            }
        }
    }
}
