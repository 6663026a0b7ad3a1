using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Microsoft.Maui.Networking;
using DrareTia;
using BRAVANIA.FENTEFEN.Libraries;
using static BRAVANIA.FENTEFEN.Libraries.DefaultModel;
using Color = Android.Graphics.Color;
using Path = System.IO.Path;

namespace BRAVANIA.FENTEFEN.Solutions
{
    /// <summary>
    /// Service that downloads single items side by side, each with its own downloader into its temp
    /// file in the cache, and moves each finished file into storage.
    /// </summary>
    [Service]
    public class DefaultDownloaderService : Service
    {
        /// <summary>
        /// The events start with an empty delegate, so raising them with no subscribers does not
        /// throw.
        /// </summary>
        public static event EventHandler<UpdateDefaultModelValues> UpdateModel = delegate { };
        public static event EventHandler<OnDefaultErrorValues> OnError = delegate { };
        public static event EventHandler<int> OnPause = delegate { };
        public static event EventHandler<int> OnStop = delegate { };
        public static event EventHandler<int> OnComplete = delegate { };
        /// <summary>
        /// Set in OnStartCommand and cleared in OnDestroy, when the last item has left the service.
        /// </summary>
        public static bool IsServiceRunning = false;
        public static DefaultDownloaderService DefaultDownloader;

        /// <summary>
        /// Each item that is downloading or waiting for the network, with its downloader, by item
        /// Id. Events from a downloader that is no longer listed here come from a transfer that was
        /// stopped on purpose, so they are ignored.
        /// </summary>
        readonly Dictionary<int, (Downloader Downloader, DefaultModel Model)> downloaders = new();

        /// <summary>
        /// The list files are read, changed and written whole, so the service makes its changes one
        /// at a time; two items finishing together would otherwise lose one of the changes.
        /// </summary>
        readonly SemaphoreSlim saving = new(1, 1);

        public DefaultDownloaderService()
        {
            DefaultDownloader = this;
        }

        public override IBinder? OnBind(Intent? intent)
        {
            // This is a started service only, and binding returns no binder.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            IsServiceRunning = true;
            // Takes up every saved item that should be downloading, including those that were
            // waiting for the network when the app last closed.
            new Thread(async () =>
            {
                foreach (var model in await DefaultDownloadManagement.ReadList(0))
                {
                    if (model.Status == DownloadStatus.Downloading || model.Status == DownloadStatus.Waiting)
                        AddItemToDownload(model);
                }
                StopIfIdle();
            }).Start();
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Starts the item, or lets it wait while there is no network. An item that is already
        /// downloading is left as it is. The download resumes from the item's temp file when one is
        /// there.
        /// </summary>
        public void AddItemToDownload(DefaultModel model)
        {
            Downloader downloader;
            lock (downloaders)
            {
                if (downloaders.ContainsKey(model.Id))
                    return;
                downloader = NewDownloader(model);
            }
            if (CheckNetwork)
                StartDownload(downloader, model);
            else
                WaitForNetwork(model);
        }

        /// <summary>
        /// A link that no request can be made for fails the same way as a failed transfer.
        /// </summary>
        void StartDownload(Downloader downloader, DefaultModel model)
        {
            try
            {
                downloader.DownloadFileAsync();
            }
            catch (Exception ex)
            {
                Downloader_OnError(downloader, model, ex.Message);
            }
        }

        public void PauseItem(int id)
        {
            EndItem(id, DownloadStatus.Pause);
        }

        public void StopItemToDownload(int id)
        {
            EndItem(id, DownloadStatus.Stoped);
        }

        public bool IsDownloading(int id)
        {
            lock (downloaders)
                return downloaders.ContainsKey(id);
        }

        Downloader NewDownloader(DefaultModel model)
        {
            var downloader = new Downloader
            {
                Url = model.Url,
                FilePath = Path.Combine(FileSystem.CacheDirectory, model.TempName),
                TimeOut = 20000
            };
            downloader.OnProgressChange += (o, e) => Downloader_OnProgressChange(downloader, model, e);
            downloader.OnError += (o, e) => Downloader_OnError(downloader, model, e);
            downloader.OnComplete += (o, e) => Downloader_OnComplete(downloader, model, e);
            downloaders[model.Id] = (downloader, model);
            return downloader;
        }

        /// <summary>
        /// True when the downloader is the item's current one; the item then leaves the service if
        /// leave is set.
        /// </summary>
        bool IsCurrent(Downloader downloader, int id, bool leave = false)
        {
            lock (downloaders)
            {
                if (!downloaders.TryGetValue(id, out var current) || current.Downloader != downloader)
                    return false;
                if (leave)
                    downloaders.Remove(id);
                return true;
            }
        }

        async void EndItem(int id, DownloadStatus status)
        {
            (Downloader Downloader, DefaultModel Model) item;
            lock (downloaders)
            {
                if (!downloaders.Remove(id, out item))
                    return;
            }
            // The item is no longer listed, so the error this stop raises is not reported.
            item.Downloader.StopDownloading();
            var model = item.Model;
            model.Status = status;
            model.ErrorText = "";
            CancelNotification(id);
            await Save(() => DefaultDownloadManagement.UpdateItem(model));
            if (status == DownloadStatus.Pause)
                OnPause(this, id);
            else
                OnStop(this, id);
            StopIfIdle();
        }

        /// <summary>
        /// The item waits with status Waiting until the network is back, then resumes with a new
        /// downloader; pausing or stopping it meanwhile ends the wait.
        /// </summary>
        async void WaitForNetwork(DefaultModel model)
        {
            Downloader downloader;
            lock (downloaders)
            {
                if (!downloaders.TryGetValue(model.Id, out var current))
                    return;
                current.Downloader.StopDownloading();
                downloader = NewDownloader(model);
            }
            model.Status = DownloadStatus.Waiting;
            var notification = new NotificationCompat.Builder(this, "ManualDownload")
                                .SetContentTitle(model.FileName).SetContentText("Waiting for network...")
                                .SetColor(Color.Rgb(44, 44, 44))
                                .SetSmallIcon(Resource.Mipmap.downloadericonnotification)
                                .SetShowWhen(false)
                                .Build();
            ((NotificationManager)GetSystemService(Context.NotificationService)).Notify(model.Id, notification);
            UpdateModel(this, new UpdateDefaultModelValues { Model = model });
            await Save(() => DefaultDownloadManagement.UpdateItem(model));
            new Thread(() =>
            {
                // Polls every second until online.
                do
                {
                    Thread.Sleep(1000);
                } while (!CheckNetwork);
                if (IsCurrent(downloader, model.Id))
                    StartDownload(downloader, model);
            }).Start();
        }

        #region DownloaderEvents
        void Downloader_OnProgressChange(Downloader sender, DefaultModel model, ProgressValues e)
        {
            if (!IsCurrent(sender, model.Id))
                return;
            // Going offline switches the item to the waiting path.
            if (!CheckNetwork)
            {
                WaitForNetwork(model);
                return;
            }
            bool StatusChanged = model.Status != DownloadStatus.Downloading;
            model.DownloadedSize = e.DownloadedLength;
            model.FileSize = e.FileLength;
            model.ProgressPercent = e.ProgressPercentage;
            model.Status = DownloadStatus.Downloading;
            model.ErrorText = "";
            // One notification per item, under the item's Id.
            NotificationManagement.UpdateNotification(e, model.FileName, model.Id);
            UpdateModel(this, new UpdateDefaultModelValues
            {
                Model = model,
                Values = e
            });
            // The item is saved when its status changes; its progress lives in its temp file.
            if (StatusChanged)
                _ = Save(() => DefaultDownloadManagement.UpdateItem(model));
        }

        async void Downloader_OnError(Downloader sender, DefaultModel model, string e)
        {
            if (!IsCurrent(sender, model.Id, true))
                return;
            await SaveError(model, e);
        }

        async void Downloader_OnComplete(Downloader sender, DefaultModel model, DownloadCompleteValues e)
        {
            if (!IsCurrent(sender, model.Id, true))
                return;
            model.DownloadedSize = e.FileLength;
            model.FileSize = e.FileLength;
            model.ProgressPercent = 100;
            UpdateModel(this, new UpdateDefaultModelValues
            {
                Model = model,
                Values = new ProgressValues
                {
                    DownloadedLength = e.FileLength,
                    FileLength = e.FileLength,
                    ProgressPercentage = 100
                }
            });
            var path = FolderManagement.GetPath(model.FileName, model.FileExtention);
            try
            {
                File.Move(Path.Combine(FileSystem.CacheDirectory, model.TempName), path.FilePath, true);

                // The completion notice takes the place of the item's progress notification.
                var notification = new NotificationCompat.Builder(this, "ManualDownload")
                                .SetContentTitle("Download completed").SetContentText(path.FileName)
                                .SetColor(Color.Rgb(249, 249, 249))
                                .SetSmallIcon(Resource.Mipmap.downloadericonfinished)
                                .SetShowWhen(false)
                                .Build();
                ((NotificationManager)GetSystemService(Context.NotificationService)).Notify(model.Id, notification);

                await Save(() => DownloadedFileManagement.AddItem(
                    new()
                    {
                        FileName = path.FileName,
                        CreatedDate = model.CreatedDate,
                        FullPath = path.FilePath,
                        DownloadedDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm")),
                        Extention = model.FileExtention,
                        FileSize = model.FileSize,
                        Mode = DownloadedFileModel.DownloadMode.Free,
                        Url = model.Url
                    }));
                await Save(() => DefaultDownloadManagement.DeleteItem(model.Id));
                model.Status = DownloadStatus.Done;
                OnComplete(this, model.Id);
                StopIfIdle();
            }
            catch (Exception ex)
            {
                await SaveError(model, ex.Message);
            }
        }
        #endregion

        async Task SaveError(DefaultModel model, string error)
        {
            model.Status = DownloadStatus.Error;
            model.ErrorText = error;
            CancelNotification(model.Id);
            await Save(() => DefaultDownloadManagement.UpdateItem(model));
            OnError(this, new OnDefaultErrorValues { Id = model.Id, Error = error });
            StopIfIdle();
        }

        async Task Save(Func<Task> change)
        {
            await saving.WaitAsync();
            try
            {
                await change();
            }
            finally
            {
                saving.Release();
            }
        }

        void CancelNotification(int id)
        {
            ((NotificationManager)GetSystemService(Context.NotificationService)).Cancel(id);
        }

        /// <summary>
        /// The service stops itself once no item is downloading or waiting.
        /// </summary>
        void StopIfIdle()
        {
            lock (downloaders)
            {
                if (downloaders.Count > 0)
                    return;
            }
            StopSelf();
        }

        public override void OnDestroy()
        {
            IsServiceRunning = false;
            lock (downloaders)
            {
                foreach (var item in downloaders)
                {
                    item.Value.Downloader.StopDownloading();
                    CancelNotification(item.Key);
                }
                downloaders.Clear();
            }
            base.OnDestroy();
        }

        bool CheckNetwork
        {
            get
            {
                // A WiFi profile counts as online even if internet access is not confirmed.
                if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) || Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }
                return false;
            }
        }
    }

    public class UpdateDefaultModelValues
    {
        public ProgressValues Values { get; set; } = new();
        public DefaultModel Model { get; set; } = new();
    }
    public class OnDefaultErrorValues
    {
        public int Id { get; set; }
        public string Error { get; set; } = "";
    }
}
