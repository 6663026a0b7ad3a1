using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Color = Android.Graphics.Color;
using Environment = Android.OS.Environment;

namespace BRAVANIA;

/// <summary>
/// The launcher activity. The app's code uses the running instance as its Context, and a link
/// shared into the app (text sent to it, or a link it is asked to view) waits in LinkData until
/// Home opens the add-file page with it.
/// </summary>
[Activity(MainLauncher = true, Exported = true)]
[IntentFilter(new[] { Intent.ActionSend }, Categories = new[] { Intent.CategoryDefault }, DataMimeType = "text/plain")]
[IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "http", "https" })]
public class MainActivity : MauiAppCompatActivity
{
    public static MainActivity _MainActivity;
    public static string LinkData = "";
    public static Action OnBackClick;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        _MainActivity = this;
        // The link is taken before the page renders, since Home reads it on its first render.
        if (Intent?.Action == Intent.ActionSend)
            LinkData = Intent.GetStringExtra(Intent.ExtraText) ?? "";
        else if (Intent?.Action == Intent.ActionView)
            LinkData = Intent.DataString ?? "";
        base.OnCreate(savedInstanceState);
    }

    /// <summary>
    /// From Android 11 the app needs all-files access; below it, the storage permission.
    /// </summary>
    public static bool IsPermissionGranted()
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            return Environment.IsExternalStorageManager;
        return _MainActivity.CheckSelfPermission(Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted;
    }

    /// <summary>
    /// Opens the settings screen where the user allows all-files access, or asks for the storage
    /// permission below Android 11.
    /// </summary>
    public static void TakePermission()
    {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
        {
            var intent = new Intent(Settings.ActionManageAppAllFilesAccessPermission);
            intent.SetData(Android.Net.Uri.Parse("package:" + _MainActivity.PackageName));
            _MainActivity.StartActivity(intent);
        }
        else
        {
            _MainActivity.RequestPermissions(new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, 0);
        }
    }

    public static void SetNavigationBackGround(Color color)
    {
        _MainActivity.Window.SetNavigationBarColor(color);
    }

    public static void SetStatusBackGround(Color color)
    {
        _MainActivity.Window.SetStatusBarColor(color);
    }

    /// <summary>
    /// Back goes to the page on screen, which closes a dialog, goes back or finishes the activity.
    /// </summary>
    public override void OnBackPressed()
    {
        OnBackClick();
    }
}
