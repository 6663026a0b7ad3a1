// The device program: a stand-in Android phone that runs BRAVANIA. It boots MainApplication and
// MainActivity as Android does; the app's screen is a browser page at the address it prints, and its
// console plays the rest of the phone (type 'help').
//
// Settings: --data <folder> the phone's storage (default ./device-data), --port <n> the screen's port
// on 127.0.0.1 (default 5080, 0 for a free one), --sdk <level> the Android version (default 33).
// --share <text> starts the app with text shared into it, --view <url> with a link it is asked to open.
using Android.Content;
using Android.Runtime;
using BRAVANIA;
using PlatformApi;

// Reads its arguments two at a time as name and value, so an unpaired last argument is ignored and
// a repeated name keeps its last value; it then sets the phone's storage, screen port and Android
// version, starts MainApplication, launches MainActivity with any shared text or viewed link, and
// runs console commands standing for Back, the network, the clipboard, notifications and
// permissions.
var options = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
    options[args[i].TrimStart('-')] = args[i + 1];
Phone.DataFolder = options.GetValueOrDefault("data", "device-data");
Phone.WebViewPort = int.Parse(options.GetValueOrDefault("port", "5080"));
Phone.SdkInt = int.Parse(options.GetValueOrDefault("sdk", "33"));

// Android creates the application itself with a real JNI handle; here it is constructed directly
// with a zero handle.
var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
application.OnCreate();
var intent = new Intent(application, typeof(MainActivity));
if (options.TryGetValue("share", out var text))
    intent.SetAction(Intent.ActionSend).PutExtra(Intent.ExtraText, text);
// When both share and view are given, the action ends as View, but the shared text stays in the
// extras.
if (options.TryGetValue("view", out var url))
    intent.SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(url));
Phone.Launch(typeof(MainActivity), intent);
Phone.Print($"[device] Android {Phone.SdkInt}, storage in {Phone.Folder()}; type 'help' for the phone's commands");

var viewNames = typeof(Resource.Id).GetFields().ToDictionary(field => (int)field.GetValue(null)!, field => field.Name);
string? line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault())
    {
        case null:
            break;
        case "back":
            Phone.Activity?.RunOnUiThread(Phone.Activity.OnBackPressed);
            break;
        case "network" when words.Length == 2 && words[1] is "on" or "off":
            Phone.NetworkOn = words[1] == "on";
            Phone.Print($"[device] network {words[1]}");
            break;
        case "clipboard" when words.Length == 3 && words[1] == "set":
            Phone.ClipboardText = words[2];
            break;
        case "clipboard" when words.Length == 2 && words[1] == "show":
            Phone.Print($"[clipboard] {Phone.ClipboardText}");
            break;
        case "notifications":
            var shown = Phone.NotificationManager.Posted;
            Phone.Print($"[device] {shown.Length} notifications");
            foreach (var (id, notification) in shown)
            {
                Phone.Print($"#{id} [{notification.ChannelId}] {notification.Title} {notification.Text}{(notification.Ongoing ? " (ongoing)" : "")}");
                var views = notification.BigContentView;
                foreach (var (view, value) in views?.Texts ?? [])
                    Phone.Print($"    {viewNames.GetValueOrDefault(view)}: {value}");
                foreach (var (view, value) in views?.Progress ?? [])
                    Phone.Print($"    {viewNames.GetValueOrDefault(view)}: {value}%");
                var buttons = (views?.ClickIntents.Keys.Select(view => viewNames.GetValueOrDefault(view)) ?? []).ToList();
                if (notification.ContentIntent != null)
                    buttons.Insert(0, "content");
                if (buttons.Count > 0)
                    Phone.Print($"    buttons: {string.Join(" ", buttons)}");
            }
            break;
        case "tap" when words.Length >= 2 && int.TryParse(words[1], out var tapped):
            var posted = Phone.NotificationManager.Posted.FirstOrDefault(item => item.Key == tapped).Value;
            var button = words.Length == 3 ? words[2] : "content";
            var pending = button == "content" ? posted?.ContentIntent
                : posted?.BigContentView?.ClickIntents.GetValueOrDefault(viewNames.FirstOrDefault(name => name.Value == button).Key);
            if (pending == null)
                Phone.Print($"[device] notification {tapped} has no button {button}");
            else
                pending.Send();
            break;
        case "allow" when Phone.PermissionScreen != null:
            Phone.AllowStorage();
            break;
        case "quit":
            Environment.Exit(0);
            break;
        default:
            Phone.Print("""
                [device] commands:
                  back                   the phone's Back button
                  network on|off         the network switch (Wi-Fi with internet, or nothing)
                  clipboard set <text>   put text on the clipboard
                  clipboard show         show the clipboard's text
                  notifications          list the notifications, their texts and buttons
                  tap <id> [button]      tap a notification, or one of its buttons
                  allow                  allow what the permission screen asks
                  quit
                """);
            break;
    }
}
