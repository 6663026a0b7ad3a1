// Stand-in for Android.Content (Context, Intent, BroadcastReceiver) and Android.Content.PM, run by
// the stand-in phone (PlatformApi.Phone): services start and stop in this process, activities open
// on its screen.
using Android.App;
using Android.Runtime;
using PlatformApi;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public string PackageName => Phone.PackageName;

        public Java.Lang.Object? GetSystemService(string name)
        {
            return name == NotificationService ? Phone.NotificationManager : null;
        }

        /// <summary>
        /// Creates the service if it is not running, then hands it the intent (OnStartCommand).
        /// </summary>
        public void StartService(Intent service)
        {
            Phone.StartService(service);
        }

        /// <summary>
        /// Stops the running service (OnDestroy); false when it was not running.
        /// </summary>
        public bool StopService(Intent service)
        {
            return Phone.StopService(service.ComponentType!);
        }

        public void StartActivity(Intent intent)
        {
            Phone.StartActivity(intent);
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, string?> extras = new();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string? Action { get; private set; }
        /// <summary>
        /// The class the intent names (its component).
        /// </summary>
        public Type? ComponentType { get; }
        public Android.Net.Uri? Data { get; private set; }
        public string? DataString => Data?.ToString();

        public Intent SetAction(string? action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri? data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string? value)
        {
            extras[name] = value;
            return this;
        }

        public string? GetStringExtra(string name)
        {
            return extras.GetValueOrDefault(name);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}
