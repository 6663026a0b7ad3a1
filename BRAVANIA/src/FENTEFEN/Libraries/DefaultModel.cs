/*
 * Plain data for one direct download: its address, names, byte counts, progress, status and error
 * text, which the downloads view formats for display.
 */
using System;

namespace BRAVANIA.FENTEFEN.Libraries
{
    public class DefaultModel
    {
        public enum DownloadStatus
        {
            Downloading, Stoped, Error, Pause, Waiting, Done
        }
        public int Id { get; set; }
        public string Url { get; set; } = "";
        public string FileName { get; set; } = "";
        public string TempName { get; set; } = "";
        public string FileExtention { get; set; } = "";
        /// <summary>
        /// Left unset, Status is Downloading, because that is the enum's first value.
        /// </summary>
        public DownloadStatus Status { get; set; }
        public int ProgressPercent { get; set; }
        public long FileSize { get; set; }
        public long DownloadedSize { get; set; }
        /// <summary>
        /// The current time is printed to the minute and parsed back, so 14:05:37 becomes 14:05.
        /// </summary>
        public DateTime CreatedDate { get; set; } = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        public string ErrorText { get; set; } = "";
    }
}
