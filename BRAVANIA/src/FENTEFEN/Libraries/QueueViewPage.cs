/*
 * Turns one download-queue entry into display strings for a list row. Each instance listens to
 * QueueDownloaderService.UpdateModel, and ModelUpdated keeps only events whose model Id matches
 * this row. On a match it swaps in the event's model, speed and remaining seconds, and the getters
 * format those values on every read. Speed and time keep their last event value, so DownloadSpeed
 * and TimeLeft return "" outside the Downloading status. The selection flags map to CSS class
 * names for the row.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class QueueViewPage : IDisposable
    {
        /// <summary>
        /// Reads the wrapped model, so the value changes when ModelUpdated replaces the model.
        /// </summary>
        public int ID
        {
            get
            {
                return model.Id;
            }
        }
        /// <summary>
        /// Bytes per second, set only by ModelUpdated from the service's update values.
        /// </summary>
        private float Speed
        {
            get;
            set;
        }
        public string DownloadSpeed
        {
            get
            {
                if (model.Status != QueueModel.DownloadStatus.Downloading)
                {
                    return "";
                }
                // Uses decimal units: 1500000 B/s gives "1.5 MB/s". Below 1000 the float prints as
                // it stands, for example "512.5 B/s".
                if (this.Speed > 1000000000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.Speed) / 1000000000), 2)} GB/s";
                }
                else if (this.Speed >= 1000000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.Speed) / 1000000), 2)} MB/s";
                }
                else if (this.Speed >= 1000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.Speed) / 1000), 2)} KB/s";
                }
                else
                {
                    return $"{this.Speed} B/s";
                }
            }
        }
        /// <summary>
        /// Seconds remaining, set only by ModelUpdated.
        /// </summary>
        private long time
        {
            get;
            set;
        }
        public string TimeLeft
        {
            get
            {
                if (model.Status != QueueModel.DownloadStatus.Downloading)
                {
                    return "";
                }
                else
                {
                    // 5400 gives "1.5 hours left" and 90 gives "1.5 minutes left". Because both
                    // tests are strict, exactly 3600 gives "60 minutes left" and exactly 60 gives
                    // "60 seconds left". Both 1 and 0 use the singular "second left".
                    if (this.time > 3600)
                    {
                        return $"{Math.Round((Convert.ToDouble(this.time) / 3600), 2)} hours left";
                    }
                    else if (this.time > 60)
                    {
                        return $"{Math.Round((Convert.ToDouble(this.time) / 60), 2)} minutes left";
                    }
                    else
                    {
                        return $"{this.time} {(this.time > 1 ? "seconds left" : "second left")}";
                    }
                }
            }
        }
        public string FileLength
        {
            get
            {
                // Empty only when both sizes are zero, so a known total with nothing downloaded
                // yet shows " 0 B / 3 MB".
                if (model.DownloadedSize == 0 && model.FileSize == 0)
                {
                    return "";
                }
                // Builds "downloaded / total" with a leading space and scales each side on its
                // own: 2500 and 3000000 give " 2.5 KB / 3 MB".
                string d = "";
                if (this.model.DownloadedSize > 1000000000)
                {
                    d = $" {Math.Round((Convert.ToDouble(this.model.DownloadedSize) / 1000000000), 2)} GB / ";
                }
                else if (this.model.DownloadedSize >= 1000000)
                {
                    d = $" {Math.Round((Convert.ToDouble(this.model.DownloadedSize) / 1000000), 2)} MB / ";
                }
                else if (this.model.DownloadedSize >= 1000)
                {
                    d = $" {Math.Round((Convert.ToDouble(this.model.DownloadedSize) / 1000), 2)} KB / ";
                }
                else
                {
                    d = $" {this.model.DownloadedSize} B / ";
                }
                if (this.model.FileSize > 1000000000)
                {
                    d += $"{Math.Round((Convert.ToDouble(this.model.FileSize) / 1000000000), 2)} GB";
                }
                else if (this.model.FileSize >= 1000000)
                {
                    d += $"{Math.Round((Convert.ToDouble(this.model.FileSize) / 1000000), 2)} MB";
                }
                else if (this.model.FileSize >= 1000)
                {
                    d += $"{Math.Round((Convert.ToDouble(this.model.FileSize) / 1000), 2)} KB";
                }
                else
                {
                    d += $"{this.model.FileSize} B";
                }
                return d;
            }
        }
        public string ProgressPercent
        {
            get
            {
                // Shows the model's value as it stands with a percent sign; this getter does no
                // rounding or clamping.
                return $"{model.ProgressPercent}%";
            }
        }
        public bool SelectionMode
        {
            get; set;
        }
        public string SelectionModeClass
        {
            get
            {
                // Gives the CSS class name the row markup applies while selection mode is on;
                // SelectedClass below works the same way with "selected".
                if (SelectionMode == false)
                {
                    return "";
                }
                return "selectionmode";
            }
        }
        public bool Selected
        {
            get; set;
        }
        public string SelectedClass
        {
            get
            {
                if (Selected == false)
                {
                    return "";
                }
                return "selected";
            }
        }
        /// <summary>
        /// Starts as a new QueueModel so the getters can read something before the first matching
        /// event arrives. ModelUpdated replaces this reference rather than copying fields into it.
        /// </summary>
        public QueueModel model
        {
            get;
            set;
        } = new();
        /// <summary>
        /// Every instance subscribes to a static event; the view disposes a row when it drops it,
        /// which unsubscribes it.
        /// </summary>
        public QueueViewPage()
        {
            Solutions.QueueDownloaderService.UpdateModel += ModelUpdated;
        }
        public void Dispose()
        {
            Solutions.QueueDownloaderService.UpdateModel -= ModelUpdated;
        }
        public string ProgressColor
        {
            get
            {
                // Returns one color string for each of the three checked statuses; any other
                // status falls through to the last one.
                if (model.Status == QueueModel.DownloadStatus.InQueue)
                {
                    return "#B40AFF";
                }
                else if (model.Status == QueueModel.DownloadStatus.Downloading)
                {
                    return "#FF7DEA";
                }
                else if (model.Status == QueueModel.DownloadStatus.Stoped)
                {
                    return "#7D7D7D";
                }
                else
                {
                    return "#FF4E00";
                }
            }
        }
        private void ModelUpdated(object o, Solutions.UpdateQueueModelValues e)
        {
            // Every row receives every event, and this Id check stops a row from taking another
            // entry's data. All three values are set together, so status, time and speed always
            // come from the same event.
            if (e.Model.Id == this.model.Id)
            {
                this.model = e.Model;
                this.time = e.Values.TimeLeft;
                this.Speed = e.Values.Speed;
            }
        }

    }
}
