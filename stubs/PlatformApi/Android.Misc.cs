// Stand-in for the smaller Android namespaces BRAVANIA uses: Android.Graphics.Color, the
// notification RemoteViews (they keep the texts, progress and click intents set on each view id),
// Android.Views.Window, Android.Net.Uri, Android.Provider.Settings and
// Android.Manifest.
using Android.App;

namespace Android.Graphics
{
    public readonly struct Color
    {
        readonly int argb;

        Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White => Rgb(255, 255, 255);

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue);
        }

        public static implicit operator int(Color color) => color.argb;
    }
}

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string? packageName, int layoutId)
        {
        }
        public Dictionary<int, string> Texts { get; } = new();
        public Dictionary<int, int> Progress { get; } = new();
        public Dictionary<int, PendingIntent> ClickIntents { get; } = new();

        public void SetTextViewText(int viewId, string? text)
        {
            Texts[viewId] = text ?? "";
        }

        /// <summary>
        /// The indeterminate flag is ignored and only a whole percentage is kept, rounded down (max
        /// 200, progress 50 gives 25), whereas Android applies max, progress and the flag to the
        /// layout's bar.
        /// </summary>
        public void SetProgressBar(int viewId, int max, int progress, bool indeterminate)
        {
            Progress[viewId] = max == 0 ? 0 : progress * 100 / max;
        }

        public void SetOnClickPendingIntent(int viewId, PendingIntent? pendingIntent)
        {
            ClickIntents[viewId] = pendingIntent!;
        }
    }
}

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        // The screen is a browser page, which has no status or navigation bar to colour.
        public void SetStatusBarColor(Android.Graphics.Color color)
        {
        }

        public void SetNavigationBarColor(Android.Graphics.Color color)
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
