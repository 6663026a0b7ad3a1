/*
 * Plain data for a finished download: where it came from, where it now lies on disk, its size and
 * dates, and whether it came through the queue.
 */
using System;
using System.Collections.Generic;

namespace BRAVANIA.FENTEFEN.Libraries
{
    public class DownloadedFileModel
    {
        public enum DownloadMode
        {
            Queue,Free
        }
        public int Id { get; set; }
        public string Extention { get; set; } = "";
        public long FileSize { get; set; }
        public string FileName { get; set; } = "";
        public string Url { get; set; } = "";
        public string FullPath { get; set; } = "";
        public DateTime CreatedDate { get; set; } = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        public DateTime DownloadedDate { get; set; } = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        /// <summary>
        /// Left unset, Mode is Queue, the enum's first value; both dates above start at the
        /// construction minute with seconds dropped.
        /// </summary>
        public DownloadMode Mode { get; set; }
    }
}
