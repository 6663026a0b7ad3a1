/*
 * Runs a foreground service that carries out the download queue's schedule. A background loop
 * every three seconds compares the clock with the start and stop times in ASModel, then starts or
 * stops QueueDownloaderService and reposts notification 3000 with the state. The static
 * IsServiceRunning and OnStatusChange let other code see when the service starts and stops.
 * OnDestroy ends the loop, stops the downloader if it is running, clears the notifications and
 * updates the queue status.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using BRAVANIA.FENTEFEN.Libraries;
using AndroidApp = Android.App.Application;

namespace BRAVANIA.FENTEFEN.Solutions;

[Service]
public class QueueTimerService : Service
{
    public static bool IsServiceRunning = false;
    /// <summary>
    /// The empty delegate lets the event be raised without a null check.
    /// </summary>
    public static event EventHandler OnStatusChange = delegate { };
    public override IBinder OnBind(Intent intent)
    {
        // Returning null means the service can only be started, not bound.
        return null;
    }

    private ASModel AppSetting;
    private bool TimerTick;

    public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
    {
        IsServiceRunning = true;
        var notify = new NotificationCompat.Builder(this, "QueueDownload").
            SetContentTitle("Queue timer").
                SetColor(Color.Rgb(249, 249, 249)).
                SetSmallIcon(Resource.Drawable.ic_queue_notify).
                SetShowWhen(false).
                SetOngoing(true).Build();

        // Later Notify calls in the loop reuse Id 3000, so each replaces this notification.
        StartForeground(3000, notify);
        OnStatusChange(this, null);

        // A new settings object on each start; the loop reloads it with UpdateData on every tick.
        AppSetting = new ASModel();
        TimerTick = true;
        // Timer only starts its thread and returns; Sticky asks Android to recreate the service if
        // it is killed.
        Timer();
        return StartCommandResult.Sticky;
    }

    private void Timer()
    {
        var notificationLayout = new RemoteViews(PackageName, Resource.Layout.notification_queue);
        var main_bi = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), PendingIntentFlags.Immutable);

        var stop_i = new Intent(this, typeof(NotificationClick));
        stop_i.SetAction("Stop");
        var stop_bi = PendingIntent.GetBroadcast(this, 1, stop_i, PendingIntentFlags.Immutable);

        var start_i = new Intent(this, typeof(NotificationClick));
        start_i.SetAction("Start");
        var start_bi = PendingIntent.GetBroadcast(this, 2, start_i, PendingIntentFlags.Immutable);

        // Setting opens MainActivity; Cancel and Start send the "Stop" and "Start" broadcasts to
        // NotificationClick.
        notificationLayout.SetOnClickPendingIntent(Resource.Id.Fentefen_Setting, main_bi);
        notificationLayout.SetOnClickPendingIntent(Resource.Id.Fentefen_Cancel, stop_bi);
        notificationLayout.SetOnClickPendingIntent(Resource.Id.Fentefen_Start, start_bi);
        new Thread(() =>
        {
            AppSetting.UpdateData();
            // Settings are loaded once before the first one-second wait.
            Thread.Sleep(1000);
            while (TimerTick)
            {
                // With either clock on, the schedule decides; with neither on, the downloader is
                // kept running.
                if (AppSetting.QueueStartClock || AppSetting.QueueStopClock)
                {
                    // Without a midnight crossing: start 08:30, stop 17:00, now 12:10 gives
                    // IsInStartTime true (8 < 12) and IsBeforeStopTime true (17 > 12), so the
                    // downloader starts. With only a start clock, IsBeforeStopTime is always true.
                    if (!QueueDownloaderService.IsServiceRunning)
                    {
                        // A window that crosses midnight (e.g. start 22:00, stop 02:00) is open
                        // after its start time or before its stop time.
                        if (CrossesMidnight ? IsInStartTime() || IsBeforeStopTime() : IsInStartTime() && IsBeforeStopTime())
                        {
                            StartService(new Intent(this, typeof(QueueDownloaderService)));
                            var notify = new NotificationCompat.Builder(this, "QueueDownload").
                                SetContentTitle("Queue timer").
                                SetContentText("Service has been started").
                                SetCustomBigContentView(notificationLayout).
                                SetColor(Color.Rgb(249, 249, 249)).
                                SetSmallIcon(Resource.Drawable.ic_queue_notify).
                                SetShowWhen(false).
                                SetOngoing(true).Build();
                            ((NotificationManager)GetSystemService(NotificationService)).Notify(3000, notify);
                        }
                        else
                        {
                            var time = "";
                            // Pads to two digits: hour 7, minute 5 gives "07 : 05".
                            time += AppSetting.StartHour.ToString().Length == 1 ? $"0{AppSetting.StartHour} : " : AppSetting.StartHour.ToString() + " : ";
                            time += AppSetting.StartMinute.ToString().Length == 1 ? $"0{AppSetting.StartMinute}" : AppSetting.StartMinute.ToString();
                            var notify = new NotificationCompat.Builder(this, "QueueDownload").
                                SetContentTitle("Queue timer").
                                SetContentText("Download will start at " + time).
                                SetColor(Color.Rgb(249, 249, 249)).
                                SetSmallIcon(Resource.Drawable.ic_pause).
                                SetCustomBigContentView(notificationLayout).
                                SetShowWhen(false).
                                SetOngoing(true).Build();
                            ((NotificationManager)GetSystemService(NotificationService)).Notify(3000, notify);
                        }
                    }
                    else if (AppSetting.QueueStopClock)
                    {
                        // Once the window has closed, the downloader is stopped; the next tick
                        // starts it again only if the window is open.
                        if (CrossesMidnight ? !IsInStartTime() && !IsBeforeStopTime() : !IsBeforeStopTime())
                        {
                            QueueDownloaderService.QueueDownloader.StopService();
                        }
                        else
                        {
                            var time = "";
                            time += AppSetting.StopHour.ToString().Length == 1 ? $"0{AppSetting.StopHour} : " : AppSetting.StopHour.ToString() + " : ";
                            time += AppSetting.StopMinute.ToString().Length == 1 ? $"0{AppSetting.StopMinute}" : AppSetting.StopMinute.ToString();
                            var notify = new NotificationCompat.Builder(this, "QueueDownload").
                                SetContentTitle("Queue timer").
                                SetContentText("Download will stop at " + time).
                                SetColor(Color.Rgb(249, 249, 249)).
                                SetCustomBigContentView(notificationLayout).
                                SetSmallIcon(Resource.Drawable.ic_pause).
                                SetShowWhen(false).
                                SetOngoing(true).Build();
                            ((NotificationManager)GetSystemService(NotificationService)).Notify(3000, notify);
                        }
                    }
                    else
                    {
                        // Reached when only the start clock is on and the downloader runs, so
                        // there is no stop time to show.
                        var notify = new NotificationCompat.Builder(this, "QueueDownload").
                            SetContentTitle("Queue timer").
                            SetContentText("Queue won't stop").
                            SetColor(Color.Rgb(249, 249, 249)).
                            SetCustomBigContentView(notificationLayout).
                            SetSmallIcon(Resource.Drawable.ic_pause).
                            SetShowWhen(false).
                            SetOngoing(true).Build();
                        ((NotificationManager)GetSystemService(NotificationService)).Notify(3000, notify);
                    }
                    // Reloading on each tick lets changed settings take effect on the next pass.
                    AppSetting.UpdateData();
                }
                else
                {
                    // With no clocks, a downloader that has stopped is started again on the next
                    // tick.
                    if (!QueueDownloaderService.IsServiceRunning)
                    {
                        StartService(new Intent(this, typeof(QueueDownloaderService)));
                    }
                    var notify = new NotificationCompat.Builder(this, "QueueDownload").
                                SetContentTitle("Queue timer").
                                SetContentText("Service has been started").
                                SetCustomBigContentView(notificationLayout).
                                SetColor(Color.Rgb(249, 249, 249)).
                                SetSmallIcon(Resource.Drawable.ic_queue_notify).
                                SetShowWhen(false).
                                SetOngoing(true).Build();
                    ((NotificationManager)GetSystemService(NotificationService)).Notify(3000, notify);
                    AppSetting.UpdateData();
                }
                // The loop runs until OnDestroy clears TimerTick; a tick that begins after that
                // does not run.
                Thread.Sleep(3000);
            }
        })
        { IsBackground = true }.Start();
    }
    /// <summary>
    /// True when both clocks are on and the start time comes after the stop time in the day.
    /// </summary>
    private bool CrossesMidnight
    {
        get
        {
            // Start 22:00 (1320 minutes) and stop 02:00 (120) give 1320 > 120, so true. Equal
            // times give false, and the window is then empty, because at that minute
            // IsBeforeStopTime is already false.
            return AppSetting.QueueStartClock && AppSetting.QueueStopClock &&
                AppSetting.StartHour * 60 + AppSetting.StartMinute > AppSetting.StopHour * 60 + AppSetting.StopMinute;
        }
    }
    /// <summary>
    /// True from the start minute up to 23:59 and false before it; e.g. start 08:30 gives false at
    /// 08:29 and true at 08:30 and 09:00. The hour comes from "HH", a 24-hour clock. With the start
    /// clock off it is always true.
    /// </summary>
    private bool IsInStartTime()
    {
        if (AppSetting.QueueStartClock)
        {
            if (AppSetting.StartHour < int.Parse(DateTime.Now.ToString("HH")))
            {
                return true;
            }
            else if (AppSetting.StartHour == int.Parse(DateTime.Now.ToString("HH")))
            {
                if (AppSetting.StartMinute <= DateTime.Now.Minute)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }
        else return true;
    }
    /// <summary>
    /// True until the stop minute and false from it on; e.g. stop 17:00 gives true at 16:59 and
    /// false at 17:00. With the stop clock off it is always true.
    /// </summary>
    private bool IsBeforeStopTime()
    {
        if (AppSetting.QueueStopClock)
        {
            if (AppSetting.StopHour > int.Parse(DateTime.Now.ToString("HH")))
            {
                return true;
            }
            else if (AppSetting.StopHour == int.Parse(DateTime.Now.ToString("HH")))
            {
                if (AppSetting.StopMinute > DateTime.Now.Minute)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }
        else return true;
    }

    /// <summary>
    /// Being async void, OnDestroy returns to Android at the first await, so OnStatusChange and
    /// base.OnDestroy run only after ChangeStatus completes.
    /// </summary>
    public override async void OnDestroy()
    {
        // The loop sees this after its current sleep ends and does not start another tick.
        TimerTick = false;
        if (QueueDownloaderService.IsServiceRunning)
        { QueueDownloaderService.QueueDownloader.StopService(); }
        // Cleared before OnStatusChange is raised, so listeners see the service as stopped.
        IsServiceRunning = false;
        var manager = (NotificationManager)GetSystemService(NotificationService);
        // Removes both the timer notification 3000 and notification 2000.
        manager.Cancel(3000); manager.Cancel(2000);
        await QueueDownloadManagement.ChangeStatus();
        OnStatusChange(this, null);
        base.OnDestroy();
    }
}
