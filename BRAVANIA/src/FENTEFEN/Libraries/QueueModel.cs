/*
 * Plain data for one entry in the download queue: its download state and the Row that sets its
 * place in the queue.
 */
using System;

namespace BRAVANIA.FENTEFEN.Libraries
{
    public class QueueModel
    {
        public enum DownloadStatus
        {
            Downloading, Stoped, Error, InQueue, Done
        }
        public int Id { get; set; }
        /// <summary>
        /// The queue service downloads the entry with the lowest Row and raises Row when an entry
        /// fails, moving it later in the queue.
        /// </summary>
        public int Row { get; set; }
        public string FileName { get; set; } = "";
        public string FileExtention { get; set; } = "";
        public string Url { get; set; } = "";
        /// <summary>
        /// CreatedDate is a field, not a property, and holds the construction minute; new entries
        /// start with Status InQueue.
        /// </summary>
        public DateTime CreatedDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        public string TempName { get; set; } = "";
        public DownloadStatus Status { get; set; } = DownloadStatus.InQueue;
        public int ProgressPercent { get; set; }
        public long FileSize { get; set; }
        public long DownloadedSize { get; set; }
        public string ErrorText { get; set; } = "";
    }
}
