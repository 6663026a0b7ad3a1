// Stand-in for the .NET MAUI Essentials APIs BRAVANIA uses, working on the stand-in phone
// (PlatformApi.Phone): the app's folders are under its data folder, Connectivity follows its network
// switch, the clipboard holds its text, and Launcher and Browser print what they would open.
using PlatformApi;

namespace Microsoft.Maui.Storage
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Phone.Folder("data", Phone.PackageName, "files");
        public static string CacheDirectory => Phone.Folder("data", Phone.PackageName, "cache");
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}

namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess
    {
        None = 1,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        WiFi = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Phone.NetworkOn ? [ConnectionProfile.WiFi] : [];
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public class OpenFileRequest
    {
        public Microsoft.Maui.Storage.ReadOnlyFile? File { get; set; }
    }

    public static class Launcher
    {
        public static Task<bool> OpenAsync(OpenFileRequest request)
        {
            Phone.Print($"[launcher] open file {request.File?.FullPath}");
            return Task.FromResult(true);
        }
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri)
        {
            Phone.Print($"[browser] open {uri}");
            return Task.FromResult(true);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
    public static class Clipboard
    {
        public static Task SetTextAsync(string? text)
        {
            Phone.ClipboardText = text;
            return Task.CompletedTask;
        }

        public static Task<string?> GetTextAsync()
        {
            return Task.FromResult(Phone.ClipboardText);
        }
    }
}
