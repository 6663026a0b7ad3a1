// Stand-in for AndroidX.Core.App.NotificationCompat: the builder makes the stand-in Notification
// that Android.App.NotificationManager posts.
using Android.App;
using Android.Content;
using Android.Widget;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification notification = new();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string? title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string? text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetCustomBigContentView(RemoteViews? contentView)
            {
                notification.BigContentView = contentView;
                return this;
            }

            public Builder SetContentIntent(PendingIntent? intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                notification.Ongoing = ongoing;
                return this;
            }

            // Icon, colour and time stamp only change how the notification looks.
            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetShowWhen(bool show)
            {
                return this;
            }

            /// <summary>
            /// Each call returns the same object, so setters called after Build change
            /// notifications already built; AndroidX makes a new Notification on every call.
            /// </summary>
            public Notification Build()
            {
                return notification;
            }
        }
    }
}
