/*
 * Builds and posts a download progress notification with a custom expanded layout, filling it from
 * a ProgressValues and formatting sizes, speed and time left with 1000-based units. Tapping the
 * notification opens MainActivity.
 */
using Android.Widget;
using DrareTia;
using AndroidX.Core.App;
using AndroidApp = Android.App.Application;

namespace BRAVANIA.FENTEFEN.Solutions;
public class NotificationManagement
{
    /// <summary>
    /// Rebuilds and reposts the progress notification under notificationId, so later calls with
    /// the same Id replace it. keepGoing sets whether the user can swipe it away.
    /// </summary>
    public static void UpdateNotification(ProgressValues values, string filename, int notificationId, bool keepGoing = true, string channel = "ManualDownload")
    {
        var intent = new Android.Content.Intent(AndroidApp.Context, typeof(MainActivity));
        var pIntent = Android.App.PendingIntent.GetActivity(AndroidApp.Context, 0, intent, Android.App.PendingIntentFlags.Immutable);

        var bigView = new RemoteViews(AndroidApp.Context.PackageName, Resource.Layout.notificationS);
        bigView.SetTextViewText(Resource.Id.Fentefen_Title, filename);
        bigView.SetTextViewText(Resource.Id.Fentefen_Process_Size, " "
            + SizeFormat(values.DownloadedLength) + " / " + SizeFormat(values.FileLength));
        bigView.SetTextViewText(Resource.Id.Fentefen_Process_Present, $"{values.ProgressPercentage}%");
        // The maximum is 100, so ProgressPercentage is read as 0..100; false makes the bar
        // determinate.
        bigView.SetProgressBar(Resource.Id.FentefenProcessBarNotification, 100, values.ProgressPercentage, false);
        bigView.SetTextViewText(Resource.Id.Fentefen_Process_Speed, SpeedFormat(values.Speed));
        bigView.SetTextViewText(Resource.Id.Fentefen_Process_TimeLeft, TimeFormat(values.TimeLeft));

        // On Android 8 and later the channel must already exist, or the notification is not shown.
        var notification = new NotificationCompat.Builder(AndroidApp.Context, channel)
            .SetContentTitle($"({values.ProgressPercentage}%) {filename}")
            .SetCustomBigContentView(bigView)
            .SetColor(Android.Graphics.Color.Rgb(249, 249, 249))
            .SetSmallIcon(Resource.Drawable.ic_notification)
            .SetShowWhen(false)
            .SetContentIntent(pIntent)
            .SetOngoing(keepGoing).Build();

        var manager = (Android.App.NotificationManager)AndroidApp.Context.GetSystemService(Android.App.Service.NotificationService);
        manager.Notify(notificationId, notification);
    }

    /// <summary>
    /// Uses decimal units: 1500000 gives "1.5 MB", 999 gives "999 B". GB uses &gt; while the others
    /// use &gt;=, so exactly 1000000000 shows as "1000 MB".
    /// </summary>
    private static string SizeFormat(long size)
    {
        if (size > 1000000000)
            return $"{Math.Round(Convert.ToDouble(size) / 1000000000, 2)} GB";
        else if (size >= 1000000)
            return $"{Math.Round(Convert.ToDouble(size) / 1000000, 2)} MB";
        else if (size >= 1000)
            return $"{Math.Round(Convert.ToDouble(size) / 1000, 2)} KB";
        else
            return $"{size} B";
    }
    /// <summary>
    /// Same thresholds as SizeFormat, applied to bytes per second.
    /// </summary>
    private static string SpeedFormat(float speed)
    {
        // Below 1000 the float is printed as is, e.g. 512.5 gives "512.5 B/s".
        if (speed > 1000000000)
            return $"{Math.Round(Convert.ToDouble(speed) / 1000000000, 2)} GB/s";
        else if (speed >= 1000000)
            return $"{Math.Round(Convert.ToDouble(speed) / 1000000, 2)} MB/s";
        else if (speed >= 1000)
            return $"{Math.Round(Convert.ToDouble(speed) / 1000, 2)} KB/s";
        else
            return $"{speed} B/s";
    }
    /// <summary>
    /// 5400 gives "1.5 hours left" and 90 gives "1.5 minutes left". The tests are strict, so
    /// exactly 3600 gives "60 minutes left"; 0 and 1 both use "second left".
    /// </summary>
    private static string TimeFormat(long time)
    {
        if (time > 3600)
            return $"{Math.Round(Convert.ToDouble(time) / 3600, 2)} hours left";
        else if (time > 60)
            return $"{Math.Round(Convert.ToDouble(time) / 60, 2)} minutes left";
        else
            return $"{time} " + (time > 1 ? "seconds left" : "second left");
    }
}
