/*
 * View-model for one row of the direct downloads list. It wraps a DefaultModel and, through
 * handlers on DefaultDownloaderService's static events, keeps status, speed and time left for its
 * own Id. It saves the model only when an error arrives. The view properties turn these values
 * into display text in decimal units, into CSS class names, and into a progress colour chosen by
 * status.
 */
using BRAVANIA.FENTEFEN.Libraries;
using static BRAVANIA.FENTEFEN.Libraries.DefaultModel;

namespace BRAVANIA.FENTEFEN.Solutions
{
    public class DownloadsViewPage : IDisposable
    {
        #region NonViewProperty
        public int ID
        {
            get { return model.Id; }
        }
        /// <summary>
        /// ModelUpdated replaces this object as a whole, so a reference taken before an update no
        /// longer follows this row.
        /// </summary>
        public DefaultModel model { get; set; } = new();
        /// <summary>
        /// Speed and time come only from UpdateModel events and stay zero until the first event for
        /// this Id.
        /// </summary>
        float Speed { get; set; }
        long time { get; set; }
        #endregion

        public DownloadsViewPage()
        {
            // Every instance subscribes to the static events, so each handler must filter by its
            // own Id; the view disposes a row when it drops it, which unsubscribes it.
            DefaultDownloaderService.UpdateModel += ModelUpdated;
            DefaultDownloaderService.OnError += Failed;
            DefaultDownloaderService.OnPause += Paused;
            DefaultDownloaderService.OnStop += Stopped;
        }
        public void Dispose()
        {
            DefaultDownloaderService.UpdateModel -= ModelUpdated;
            DefaultDownloaderService.OnError -= Failed;
            DefaultDownloaderService.OnPause -= Paused;
            DefaultDownloaderService.OnStop -= Stopped;
        }
        void ModelUpdated(object o, UpdateDefaultModelValues e)
        {
            if (e.Model.Id == model.Id)
            {
                // Takes the event's model object itself, not a copy of its values, so later status
                // changes by Failed, Paused or Stopped are made on that object.
                model = e.Model;
                time = e.Values.TimeLeft;
                Speed = e.Values.Speed;
            }
        }
        /// <summary>
        /// Only the error path saves the model through DefaultDownloadManagement; Paused and
        /// Stopped change the status in memory alone.
        /// </summary>
        async void Failed(object o, OnDefaultErrorValues e)
        {
            if (e.Id == model.Id)
            {
                model.Status = DefaultModel.DownloadStatus.Error;
                model.ErrorText = e.Error;
                await DefaultDownloadManagement.UpdateItem(model);
            }
        }
        void Paused(object o, int e)
        {
            if (e == model.Id)
            {
                model.Status = DefaultModel.DownloadStatus.Pause;
                model.ErrorText = "";
            }
        }
        void Stopped(object o, int e)
        {
            if (e == model.Id)
            {
                model.Status = DefaultModel.DownloadStatus.Stoped;
                model.ErrorText = "";
            }
        }

        #region View Properties
        /// <summary>
        /// Uses decimal units. GB needs more than 1,000,000,000, while MB and KB include their
        /// lower bounds, so exactly 1,000,000,000 B/s shows 1000 MB/s and 2,500,000 shows 2.5 MB/s.
        /// The text is empty unless the status is Downloading.
        /// </summary>
        public string DownloadSpeed
        {
            get
            {
                if (model.Status == DefaultModel.DownloadStatus.Downloading)
                {
                    if (Speed > 1000000000)
                    {
                        return $"{Math.Round(Convert.ToDouble(Speed) / 1000000000.00, 2)} GB/s";
                    }
                    else if (Speed >= 1000000)
                    {
                        return $"{Math.Round(Convert.ToDouble(Speed) / 1000000.00, 2)} MB/s";
                    }
                    else if (Speed >= 1000)
                    {
                        return $"{Math.Round(Convert.ToDouble(Speed) / 1000.00, 2)} KB/s";
                    }
                    return $"{Speed} B/s";
                }
                return "";
            }
        }
        /// <summary>
        /// time is read as seconds: 5400 gives 1.5 hours left, 90 gives 1.5 minutes left, and
        /// exactly 3600 gives 60 minutes left. The singular word is used for 1 and below, and the
        /// text is empty unless the status is Downloading.
        /// </summary>
        public string TimeLeft
        {
            get
            {
                if (model.Status == DefaultModel.DownloadStatus.Downloading)
                {
                    if (time > 3600)
                    {
                        return $"{Math.Round(Convert.ToDouble(time) / 3600.00, 2)} hours left";
                    }
                    else if (time > 60)
                    {
                        return $"{Math.Round(Convert.ToDouble(time) / 60.00, 2)} minutes left";
                    }
                    return $"{time} {((time > 1) ? "seconds left" : "second left")}";
                }
                return "";
            }
        }
        /// <summary>
        /// Empty only when both sizes are zero. Otherwise each side uses the same decimal steps as
        /// DownloadSpeed, so 1500 bytes of 2,000,000 gives " 1.5 KB / 2 MB" with a leading space.
        /// </summary>
        public string FileLength
        {
            get
            {
                if (model.DownloadedSize == 0 && model.FileSize == 0)
                    return "";
                string length = "";
                if (model.DownloadedSize > 1000000000)
                {
                    length = $" {Math.Round(Convert.ToDouble(model.DownloadedSize) / 1000000000.00, 2)} GB / ";
                }
                else if (model.DownloadedSize >= 1000000)
                {
                    length = $" {Math.Round(Convert.ToDouble(model.DownloadedSize) / 1000000.00, 2)} MB / ";
                }
                else if (model.DownloadedSize >= 1000)
                {
                    length = $" {Math.Round(Convert.ToDouble(model.DownloadedSize) / 1000.00, 2)} KB / ";
                }
                else
                    length = $" {model.DownloadedSize} B / ";

                if (model.FileSize > 1000000000)
                {
                    length += $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000000000.00, 2)} GB";
                }
                else if (model.FileSize >= 1000000)
                {
                    length += $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000000.00, 2)} MB";
                }
                else if (model.FileSize >= 1000)
                {
                    length += $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000.00, 2)} KB";
                }
                else
                    length += $"{model.FileSize} B";

                return length;
            }
        }
        public string ProgressPercent
        {
            get { return $"{model.ProgressPercent}%"; }
        }
        public bool SelectionMode { get; set; }
        /// <summary>
        /// Both Class getters return CSS class names for the page, or an empty string when their
        /// flag is off.
        /// </summary>
        public string SelectionModeClass
        {
            get
            {
                if (SelectionMode)
                    return "selectionmode";
                return "";
            }
        }
        public bool Selected { get; set; }
        public string SelectedClass
        {
            get
            {
                if (Selected)
                    return "selected";
                return "";
            }
        }
        /// <summary>
        /// The four tested statuses each get their own colour; Error and Done both fall through to
        /// the last value.
        /// </summary>
        public string ProgressColor
        {
            get
            {
                if (model.Status == DownloadStatus.Waiting)
                    return "#B40AFF";
                if (model.Status == DownloadStatus.Downloading)
                    return "#FF7DEA";
                if (model.Status == DownloadStatus.Pause)
                    return "#37AAFF";
                if (model.Status == DownloadStatus.Stoped)
                    return "#7D7D7D";
                return "#FF4E00";
            }
        }
        #endregion
    }
}
