// Stand-in for Android.App: Application, Activity and Service with their lifecycle as the stand-in
// phone (PlatformApi.Phone) drives it, the notification classes and PendingIntent. The
// NotificationManager keeps the posted notifications so the device can list them and tap their
// buttons, and from Android 8 it drops a notification whose channel was never created.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using PlatformApi;

namespace Android.App
{
    public class Application : Context
    {
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Context = this;
        }

        /// <summary>
        /// The application's context, there while the app's process runs.
        /// </summary>
        public static Context Context { get; private set; } = null!;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        public Intent? Intent { get; private set; }
        public Android.Views.Window Window { get; } = new();

        internal void Create(Intent intent)
        {
            Intent = intent;
            OnCreate(null);
        }

        protected virtual void OnCreate(Bundle? savedInstanceState)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            Phone.Finished(this);
        }

        public void RunOnUiThread(Action action)
        {
            Phone.RunOnMainThread(action);
        }

        /// <summary>
        /// The permission argument is ignored: any name is granted exactly when the phone's storage
        /// switch is on, unlike Android, which checks the named permission.
        /// </summary>
        public Permission CheckSelfPermission(string permission)
        {
            return Phone.StorageAllowed ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// The request code is ignored and no result callback follows, unlike Android, which
        /// reports the user's choice through OnRequestPermissionsResult; the app sees the grant
        /// only by checking again.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.ShowPermissionScreen($"Allow {Phone.PackageName} to access {string.Join(", ", permissions)}?");
        }
    }

    public abstract class Service : Context
    {
        int? foregroundId;

        public abstract IBinder? OnBind(Intent? intent);

        public virtual StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            Phone.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && foregroundId.HasValue)
                Phone.NotificationManager.Cancel(foregroundId.Value);
            foregroundId = null;
        }

        public void StopSelf()
        {
            Phone.StopService(GetType(), this);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[]? Categories { get; set; }
        public string? DataMimeType { get; set; }
        public string[]? DataSchemes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Name and importance are dropped and only the id is kept, whereas Android stores both on
        /// the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        // Sound, vibration, lights, bubbles and badges have nothing to act on in this host.
        public void SetSound(Android.Net.Uri? sound, Android.Media.AudioAttributes? audioAttributes)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }

        public void EnableLights(bool lights)
        {
        }

        public void SetAllowBubbles(bool allowBubbles)
        {
        }

        public void SetShowBadge(bool showBadge)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; } = "";
        public string? Title { get; internal set; }
        public string? Text { get; internal set; }
        public bool Ongoing { get; internal set; }
        public PendingIntent? ContentIntent { get; internal set; }
        public RemoteViews? BigContentView { get; internal set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly HashSet<string> channels = new();
        readonly SortedDictionary<int, Notification> posted = new();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (posted)
                channels.Add(channel.Id);
        }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                if (Phone.SdkInt >= 26 && !channels.Contains(notification.ChannelId))
                {
                    Console.Error.WriteLine($"[notification] no channel \"{notification.ChannelId}\": notification {id} dropped");
                    return;
                }
                posted[id] = notification;
            }
        }

        public void Cancel(int id)
        {
            lock (posted)
                posted.Remove(id);
        }

        /// <summary>
        /// The notifications on show, by id; the device lists them.
        /// </summary>
        public KeyValuePair<int, Notification>[] Posted
        {
            get
            {
                lock (posted)
                    return posted.ToArray();
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864
    }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly Intent intent;
        readonly bool broadcast;

        PendingIntent(Context context, Intent intent, bool broadcast)
        {
            this.context = context;
            this.intent = intent;
            this.broadcast = broadcast;
        }

        /// <summary>
        /// Request code and flags are ignored, so each call gives a separate object; Android uses
        /// the request code and flags to match or update an existing pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context!, intent, false);
        }

        public static PendingIntent GetBroadcast(Context? context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context!, intent, true);
        }

        /// <summary>
        /// Delivers the intent on the main thread: a broadcast goes to a new instance of its
        /// receiver, an activity intent opens that activity.
        /// </summary>
        public void Send()
        {
            Phone.RunOnMainThread(() =>
            {
                if (broadcast)
                    ((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType!)!).OnReceive(context, intent);
                else
                    context.StartActivity(intent);
            });
        }
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object
    {
    }
}
