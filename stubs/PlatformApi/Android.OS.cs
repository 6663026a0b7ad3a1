// Stand-in for Android.OS: the SDK level is the phone's setting and the external storage is a folder
// under the phone's data folder (PlatformApi.Phone).
using PlatformApi;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkInt;
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string DirectoryMovies = "Movies";
        public const string DirectoryMusic = "Music";
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new(Phone.Folder("storage", "emulated", "0"));

        /// <summary>
        /// All-files access (Android 11 and up), as the user set it on the settings screen.
        /// </summary>
        public static bool IsExternalStorageManager => Phone.StorageAllowed;
    }
}
