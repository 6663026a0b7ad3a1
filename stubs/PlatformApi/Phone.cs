// Stand-in for the phone itself: the state behind the Android and MAUI stand-ins of this library
// (its folders, settings and switches, running services, the activity on screen, notifications).
// The device program (stubs/Device) sets it up from its settings and changes it from its console.
using Android.App;
using Android.Content;
using Microsoft.Maui.Controls;

namespace PlatformApi;

public static class Phone
{
    /// <summary>
    /// Folder that holds the phone's storage: the app's files and cache, and the shared storage.
    /// </summary>
    public static string DataFolder { get; set; } = "device-data";
    public static int SdkInt { get; set; } = 33;
    public static string PackageName { get; set; } = "com.fentefen.bravania";
    /// <summary>
    /// Port the web view serves the app's page on; 0 takes a free one.
    /// </summary>
    public static int WebViewPort { get; set; } = 5080;
    /// <summary>
    /// The network switch: on is Wi-Fi with internet access, off is no network at all.
    /// </summary>
    public static bool NetworkOn { get; set; } = true;
    public static string? ClipboardText { get; set; }

    public static Activity? Activity { get; private set; }
    /// <summary>
    /// The view the activity shows; a BlazorWebView whose page is opened in a browser.
    /// </summary>
    static View? screen;
    public static readonly NotificationManager NotificationManager = new();
    static readonly Dictionary<Type, Service> services = new();
    static int startId;

    public static string Folder(params string[] path)
    {
        var folder = Path.GetFullPath(Path.Combine([DataFolder, .. path]));
        Directory.CreateDirectory(folder);
        return folder;
    }

    public static void Print(string line) => Console.WriteLine(line);

    /// <summary>
    /// Storage access the user allowed on the permission screen; it lasts as long as the data
    /// folder, as a grant lasts on a phone.
    /// </summary>
    public static bool StorageAllowed => File.Exists(Path.Combine(DataFolder, "storage-allowed"));
    public static string? PermissionScreen { get; private set; }

    internal static void ShowPermissionScreen(string text)
    {
        PermissionScreen = text;
        Print($"[screen] {text} (type 'allow' to allow it)");
    }

    public static void AllowStorage()
    {
        File.WriteAllText(Path.Combine(Folder(), "storage-allowed"), PackageName);
        PermissionScreen = null;
        Print("[screen] storage access allowed; back to the app");
    }

    /// <summary>
    /// Starts an activity as the launcher does: creates it with its intent and shows its screen.
    /// </summary>
    public static Activity Launch(Type activityType, Intent intent)
    {
        var activity = (Activity)Activator.CreateInstance(activityType)!;
        Activity = activity;
        activity.Create(intent);
        return activity;
    }

    internal static void StartActivity(Intent intent)
    {
        if (intent.Action == Android.Provider.Settings.ActionManageAppAllFilesAccessPermission)
            ShowPermissionScreen($"Settings > All files access > {intent.DataString}: allow access to manage all files?");
        else if (Activity?.GetType() == intent.ComponentType)
            Print($"[screen] {intent.ComponentType?.Name} is already on screen");
        else if (intent.ComponentType != null)
            Launch(intent.ComponentType, intent);
    }

    internal static void Show(View view)
    {
        screen = view;
        view.Show();
    }

    internal static void Finished(Activity activity)
    {
        if (Activity != activity)
            return;
        Activity = null;
        screen?.Close();
        screen = null;
        Print("[screen] the app's activity finished; its screen is closed");
    }

    /// <summary>
    /// The phone's main thread is the web view's dispatcher, as on a phone.
    /// </summary>
    internal static void RunOnMainThread(Action action)
    {
        if (screen == null)
            action();
        else
            screen.Dispatch(action);
    }

    internal static void StartService(Intent intent)
    {
        Service? service;
        lock (services)
        {
            if (!services.TryGetValue(intent.ComponentType!, out service))
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType!)!;
                services[intent.ComponentType!] = service;
            }
        }
        service.OnStartCommand(intent, 0, Interlocked.Increment(ref startId));
    }

    internal static bool StopService(Type type, Service? only = null)
    {
        Service? service;
        lock (services)
        {
            if (!services.TryGetValue(type, out service) || (only != null && service != only))
                return false;
            services.Remove(type);
        }
        service.OnDestroy();
        return true;
    }
}
