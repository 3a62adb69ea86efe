/*
 * Defines the row types for the app's SQLite tables, which sqlite-net maps from their public
 * properties. Mode, info and video rows take their Id from the caller, while the two alert types
 * let the database assign Id and keep a separate _id value. Flags such as Activated and Deleted
 * are stored as long here, while the matching Rest types in Enums.cs use bool.
 */
using System;
using SQLite;

namespace CricketApp.Services
{
    public class CricketMode
    {
        /// <summary>
        /// There is no AutoIncrement, so Id must be set before insert. sqlite-net's Insert with an
        /// Id already in the table fails, while InsertOrReplace overwrites that row.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }
        public string ModeId { get; set; }
        public string Name { get; set; }
        public long Activated { get; set; }
        public long Deleted { get; set; }
    }
    public class CricketInfo
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string InfoId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string ImagePath { get; set; }
        public string ImageUrl { get; set; }
        public long Mode { get; set; }
        public long Sequence { get; set; }
        public long IsRedirect { get; set; }
        public long ShowImage { get; set; }
        public long Activated { get; set; }
        public long Deleted { get; set; }
    }
    public class CricketVideo
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string VideoId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string URL { get; set; }
        public string Duration { get; set; }
        public string ImageURL { get; set; }
        public string VideoURL { get; set; }
        /// <summary>
        /// Kept as a string, while RestCricketVideo.PublishDate is a DateTime, so copying between
        /// them needs a conversion.
        /// </summary>
        public string PublishDate { get; set; }
        public long Status { get; set; }
        public long Activated { get; set; }
        public long Deleted { get; set; }
    }
    public class AlertAnnouncementData
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long Activated { get; set; }
        public string DateTime { get; set; }
        public long Deleted { get; set; }
        public long _id { get; set; }
        public string Image { get; set; }
        public string Message { get; set; }
        public string Page { get; set; }
        public string PushTime { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string txt { get; set; }
        public string Img { get; set; }
    }
    /// <summary>
    /// Has the same columns as AlertAnnouncementData, except that ImagePath and img take the place
    /// of Image and Img.
    /// </summary>
    public class AlertAnnouncement_ServerData
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long Activated { get; set; }
        public string DateTime { get; set; }
        public long Deleted { get; set; }
        public long _id { get; set; }
        public string ImagePath { get; set; }
        public string Message { get; set; }
        public string Page { get; set; }
        public string PushTime { get; set; }
        public string Type { get; set; }
        public string Url { get; set; }
        public string txt { get; set; }
        public string img { get; set; }
    }
}
