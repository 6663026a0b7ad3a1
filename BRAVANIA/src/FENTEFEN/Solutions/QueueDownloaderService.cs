/*
 * Runs the download queue as an Android foreground service, one item at a time. Each pass reads
 * the queue, takes the entry with the lowest Row and points one Downloader at a temporary file in
 * the cache directory; the Downloader's progress, completion and error events then drive the rest.
 * Completion moves the file to its folder, records it as downloaded and deletes it from the queue,
 * while an error saves the entry behind all others; both then start the next pass. An empty queue
 * posts a final notification and stops both services. A broadcast receiver maps notification
 * actions to start and stop.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Microsoft.Maui.Networking;
using DrareTia;
using BRAVANIA.FENTEFEN.Libraries;
using static BRAVANIA.FENTEFEN.Libraries.QueueModel;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;

namespace BRAVANIA.FENTEFEN.Solutions
{
    [Service]
    public class QueueDownloaderService : Service
    {
        /// <summary>
        /// The events start with an empty delegate, so raising them with no subscriber does not
        /// throw.
        /// </summary>
        public static event EventHandler<UpdateQueueModelValues> UpdateModel = delegate { };
        public static event EventHandler<OnQueueErrorValues> OnError = delegate { };
        public static event EventHandler<int> OnComplete = delegate { };
        /// <summary>
        /// OnStartCommand sets this true and StopService sets it false. The receiver below checks
        /// it before starting the service, and the progress handler checks it to clear the ongoing
        /// notification.
        /// </summary>
        public static bool IsServiceRunning = false;
        /// <summary>
        /// This is the entry being downloaded. It stays null until the first pick, so
        /// DownloadingModelId has a value only after an item has been picked.
        /// </summary>
        QueueModel model;
        Downloader downloader;
        /// <summary>
        /// Each queue read replaces this list, both when picking an item and when the error handler
        /// looks for the highest Row.
        /// </summary>
        public static List<QueueModel> models;

        public int DownloadingModelId
        {
            get { return model.Id; }
        }

        /// <summary>
        /// Holds the instance constructed most recently.
        /// </summary>
        public static QueueDownloaderService QueueDownloader;


        /// <summary>
        /// Each instance owns one Downloader for its whole lifetime. The Downloader's events are
        /// attached once here and reused for every item.
        /// </summary>
        public QueueDownloaderService()
        {
            QueueDownloader = this;
            downloader = new Downloader();
            downloader.OnError += Downloader_OnError;
            downloader.OnProgressChange += Downloader_OnProgressChange;
            downloader.OnComplete += Downloader_OnComplete;
        }

        /// <summary>
        /// Returning null means clients cannot bind to the service; it can only be started.
        /// </summary>
        public override IBinder? OnBind(Intent? intent)
        {
            return null;
        }

        /// <summary>
        /// Each start command sets this false and StopService sets it true; the pick and the error
        /// handler check it before going on.
        /// </summary>
        bool IsStoped;

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {

            IsServiceRunning = true;
            //Notification
            var notification = new NotificationCompat.Builder(this, "QueueDownload")
                            .SetContentTitle("Preparing to download")
                            .SetColor(Color.Rgb(249, 249, 249))
                            .SetSmallIcon(Resource.Mipmap.downloadericonnotification)

                            .SetShowWhen(false)
                            .SetOngoing(true)
                            .Build();
            // Id 2000 is the ongoing notification. It is later reused for progress and network
            // waits and is cancelled on stop, while finished items use 2000 plus their Id.
            StartForeground(2000, notification);

            IsStoped = false;

            PrepareToDownloadItem();

            // Sticky asks Android to recreate the service after its process is killed.
            return StartCommandResult.Sticky;
        }


        void PrepareToDownloadItem()
        {
            Thread thread = new Thread(async () =>
            {
                // Stops any transfer still running before the next item is chosen.
                downloader.StopDownloading();
                models = await QueueDownloadManagement.ReadList(0);
                // A service stopped meanwhile picks nothing.
                if (IsStoped)
                    return;

                if (models.Count > 0)
                {
                    //Download the item with the lowest row
                    int itemRow = models[0].Row;
                    // Example: rows 3, 1 and 2 give itemRow 1. If two entries share the lowest
                    // row, Find returns the first one in list order.
                    for (int i = 0; i < models.Count; i++)
                    {
                        if (models[i].Row < itemRow)
                            itemRow = models[i].Row;
                    }
                    model = models.Find(x => x.Row == itemRow);
                    downloader.TimeOut = 20000;

                    // The item is picked before the network check, so a wait for the network
                    // resumes this item.
                    downloader.Url = model.Url;
                    // TempName names the temporary file, and Downloader_OnComplete moves the file
                    // from this same path.
                    downloader.FilePath = Path.Combine(FileSystem.CacheDirectory, model.TempName);
                    if (CheckNetwork)
                    {
                        // An item already at 100% whose file is still in the cache skips the
                        // download and goes straight to completion. This happens after a failed
                        // move, because the catch path stores the item with ProgressPercent 100;
                        // without the file it downloads again.
                        if (model.ProgressPercent == 100 && File.Exists(downloader.FilePath))
                        {
                            // Completion runs directly, with the stored size passed as both
                            // lengths, so the model's size does not change.
                            Downloader_OnComplete(downloader, new DownloadCompleteValues
                            {
                                DownloadedLength = model.FileSize,
                                FileLength = model.FileSize,
                            });
                        }
                        else
                        {
                            downloader.DownloadFileAsync();
                        }
                    }
                    else
                    {
                        // With no network, the picked item waits in OnConnectivityChanged.
                        OnConnectivityChanged();
                    }
                }
                else
                {
                    //No file in queue -> final notification
                    var resultIntent = new Intent(this, typeof(MainActivity));
                    // Tapping the final notification opens MainActivity.
                    var resultPendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, PendingIntentFlags.Immutable);
                    var _notification = new NotificationCompat.Builder(this, "QueueDownload")
                                    .SetContentTitle("There is no file in queue for download")
                                    .SetColor(Color.Rgb(249, 249, 249))
                                    .SetSmallIcon(Resource.Mipmap.downloadericonnotification)

                                    .SetShowWhen(false)
                                    .SetContentIntent(resultPendingIntent)
                                    .Build();
                    var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                    // The separate id 5000 keeps this message visible after the ongoing
                    // notification 2000 is cancelled on the next line.
                    manager.Notify(5000, _notification);
                    manager.Cancel(2000);

                    // The timer service is stopped only if it is running, and then this service
                    // stops itself.
                    if (QueueTimerService.IsServiceRunning)
                    {
                        StopService(new Intent(this, typeof(QueueTimerService)));
                    }
                    StopSelf();
                }
            });
            thread.Start();
        }
        bool IsWaitingForNetwork;

        /// <summary>
        /// Called from the pick, and from progress events whenever CheckNetwork fails. When the
        /// network is present, it only resumes an idle downloader.
        /// </summary>
        void OnConnectivityChanged()
        {
            if (!CheckNetwork)
            {
                // One thread waits for the network, however many progress events see it lost.
                if (IsWaitingForNetwork)
                    return;
                IsWaitingForNetwork = true;
                //If download was interrupted because of network problem this thread will be runned
                Thread thread = new Thread(() =>
                {
                    // Before polling, the current transfer is stopped and the notification
                    // switches to a waiting message.
                    if (downloader.IsDownloaderWorking)
                        downloader.StopDownloading();
                    var notification = new NotificationCompat.Builder(this, "QueueDownload")
                                        .SetContentTitle(model.FileName).SetContentText("Waiting for network...")
                                        .SetColor(Color.Rgb(44, 44, 44))
                                        .SetSmallIcon(Resource.Mipmap.downloadericonnotification)

                                        .SetShowWhen(false)
                                        .Build();
                    var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                    manager.Notify(2000, notification);
                    // Polls once a second until CheckNetwork passes, then waits five more seconds
                    // before resuming. The flag is cleared before resuming, so a later loss can
                    // start a new wait.
                    do
                    {
                        Thread.Sleep(1000);
                    } while (!CheckNetwork);
                    Thread.Sleep(5000);
                    IsWaitingForNetwork = false;
                    if (!downloader.IsDownloaderWorking)
                        downloader.ResumeDownload();
                    // Status and error text are reset here without being saved; the next progress
                    // event sets them again.
                    model.Status = DownloadStatus.Downloading;
                    model.ErrorText = "";
                });
                thread.Start();
            }
            else
            {
                if (!downloader.IsDownloaderWorking)
                    downloader.ResumeDownload();
            }
        }



        #region DownloaderEvents
        async void Downloader_OnError(object sender, string e)
        {
            // Ignored after StopService, so a stopped service neither reschedules the item nor
            // picks another.
            if (IsServiceRunning && !IsStoped)
            {
                // The queue is read again to find the highest Row. The failed item's Row starts at
                // its own value, is raised to that maximum and then incremented: with rows 1, 4
                // and 2 and the failed item at 1, it ends at Row 5, behind every other entry.
                models = await QueueDownloadManagement.ReadList(0);
                if (models.Count > 0)
                {
                    for (int i = 0; i < models.Count; i++)
                    {
                        if (models[i].Row > model.Row)
                            model.Row = models[i].Row;
                    }
                }
                model.Row++;
                model.Status = DownloadStatus.Error;
                model.ErrorText = e;
                await QueueDownloadManagement.UpdateItem(model);
                // The event carries only default values, Id 0 and an empty error; the entry's
                // error text is stored in the item saved above.
                OnError(this, new OnQueueErrorValues());

                // If the failed entry is the only one left, it is picked again at once: row 3
                // becomes 4 and is still the lowest.
                PrepareToDownloadItem();
            }
        }
        async void Downloader_OnComplete(object sender, DownloadCompleteValues e)
        {
            // The notification and the listeners are set to 100% before the move, whether or not
            // the move then succeeds.
            NotificationManagement.UpdateNotification(new ProgressValues
            {
                DownloadedLength = model.FileSize,
                FileLength = model.FileSize,
                ProgressPercentage = 100,
                Speed = 0,
                TimeLeft = 0
            }, model.FileName, 2000, false, "QueueDownload");
            model.DownloadedSize = e.FileLength;
            model.FileSize = e.FileLength;
            model.ProgressPercent = 100;
            UpdateModel(this, new UpdateQueueModelValues
            {
                Model = model,
                Values = new ProgressValues
                {
                    DownloadedLength = e.FileLength,
                    FileLength = e.FileLength,
                    ProgressPercentage = 100
                }
            });
            // GetPath supplies both the destination path and the display name used in the
            // notification and in the downloaded record.
            var path = FolderManagement.GetPath(model.FileName, model.FileExtention);
            try
            {
                // The true argument overwrites any file already at the destination.
                File.Move(Path.Combine(FileSystem.CacheDirectory, model.TempName), path.FilePath, true);

                //Notification
                var notification = new NotificationCompat.Builder(this, "QueueDownload")
                                .SetContentTitle("Download completed").SetContentText(path.FileName)
                                .SetColor(Color.Rgb(249, 249, 249))
                                .SetSmallIcon(Resource.Mipmap.downloadericonfinished)

                                .SetShowWhen(false)
                                .Build();
                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Adding the Id to 2000 gives each finished item its own notification, apart from
                // the ongoing one.
                manager.Notify(2000 + model.Id, notification);

                // DownloadedDate is the current minute with seconds dropped, and CreatedDate is
                // carried over from the queue entry.
                await DownloadedFileManagement.AddItem(
                    new()
                    {
                        FileName = path.FileName,
                        CreatedDate = model.CreatedDate,
                        FullPath = path.FilePath,
                        DownloadedDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm")),
                        Extention = model.FileExtention,
                        FileSize = model.FileSize,
                        Mode = DownloadedFileModel.DownloadMode.Queue,
                        Url = model.Url
                    });
                // The entry is deleted before OnComplete is raised and before the next pick, so
                // the next ReadList no longer returns it.
                await QueueDownloadManagement.DeleteItem(model.Id);
                OnComplete(this, model.Id);
                // Done tells StopService not to save this entry back to the queue.
                model.Status = DownloadStatus.Done;
                PrepareToDownloadItem();
            }
            catch (Exception ex)
            {
                var notification = new NotificationCompat.Builder(this, "QueueDownload")
                                .SetContentTitle("Download error").SetContentText(ex.Message)
                                .SetColor(Color.Rgb(249, 249, 249))
                                .SetSmallIcon(Resource.Mipmap.downloadericonerror)

                                .SetShowWhen(false)
                                .Build();
                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                manager.Notify(2000 + model.Id, notification);
                // Unlike the error handler, this path moves Row only one step, for example from 1
                // to 2, which can tie with the next entry. ProgressPercent stays 100 in the saved
                // item.
                model.Row++;
                model.Status = DownloadStatus.Error;
                model.ErrorText = ex.Message;
                await QueueDownloadManagement.UpdateItem(model);
                OnError(this, new OnQueueErrorValues());
                PrepareToDownloadItem();
            }
        }
        /// <summary>
        /// Runs on every progress report: it copies sizes and percent into the model, marks it
        /// Downloading and raises UpdateModel in both branches. The notification is refreshed only
        /// while CheckNetwork passes.
        /// </summary>
        void Downloader_OnProgressChange(object sender, ProgressValues e)
        {

            model.DownloadedSize = e.DownloadedLength;
            model.FileSize = e.FileLength;
            model.ProgressPercent = e.ProgressPercentage;
            model.Status = DownloadStatus.Downloading;
            model.ErrorText = "";

            if (CheckNetwork)
            {
                NotificationManagement.UpdateNotification(e, model.FileName, 2000, true, "QueueDownload");
            }
            else
            {
                OnConnectivityChanged();
            }
            UpdateModel(this, new UpdateQueueModelValues
            {
                Model = model,
                Values = e
            });
            // Once StopService has cleared IsServiceRunning, each later progress event cancels
            // notification 2000 again.
            if (!IsServiceRunning)
            {
                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                manager.Cancel(2000);
            }
        }
        #endregion

        /// <summary>
        /// Clears both flags before stopping the transfer, so the error handler and a pending pick
        /// do nothing further. The save is skipped for a Done entry, and the catch also covers a
        /// stop before any item was picked, when model is null. Unlike the inherited StopService
        /// overload, this method takes no Intent.
        /// </summary>
        public async void StopService()
        {
            IsServiceRunning = false;
            IsStoped = true;
            if (downloader.IsDownloaderWorking)
            {
                downloader.StopDownloading();
            }
            try
            {
                if (model.Status != DownloadStatus.Done)
                    await QueueDownloadManagement.UpdateItem(model);
            }
            catch { }
            var manager = (NotificationManager)GetSystemService(Context.NotificationService);
            manager.Cancel(2000);
            StopForeground(true);
            StopSelf();
        }

        bool CheckNetwork
        {
            get
            {
                // Returns true when a WiFi profile is listed even without internet access, or when
                // NetworkAccess reports Internet over any profile.
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) || Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Handles the Start and Stop notification actions; Exported = false keeps other apps from
    /// sending intents to it.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationClick : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
            if (intent.Action.Equals("Start"))
            {
                if (QueueDownloaderService.IsServiceRunning == false)
                {
                    ASModel aSModel = new ASModel();
                    // With a start clock queued, Start does not launch the service; instead it
                    // moves the saved start time to now (HH gives 0 to 23) and saves it. Otherwise
                    // the service starts at once.
                    if (aSModel.QueueStartClock == true)
                    {
                        aSModel.StartHour = int.Parse(DateTime.Now.ToString("HH"));
                        aSModel.StartMinute = DateTime.Now.Minute;
                        aSModel.SaveData();
                    }
                    else
                        context.StartService(new Intent(context, typeof(QueueDownloaderService)));
                }


            }
            // Stop only stops the timer service, and only if it is running; the download service
            // itself is not stopped here.
            if (intent.Action.Equals("Stop"))
            {
                if (QueueTimerService.IsServiceRunning == true)
                    context.StopService(new Intent(context, typeof(QueueTimerService)));
            }
        }
    }
    /// <summary>
    /// Event arguments for UpdateModel; both parts default to new objects.
    /// </summary>
    public class UpdateQueueModelValues
    {
        public ProgressValues Values { get; set; } = new();
        public QueueModel Model { get; set; } = new();
    }
    /// <summary>
    /// Event arguments for OnError; the service raises the event with these default values.
    /// </summary>
    public class OnQueueErrorValues
    {
        public int Id { get; set; }
        public string Error { get; set; } = "";
    }
}
