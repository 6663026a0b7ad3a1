using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 3)]

namespace BRAVANIA.Tests;

/// <summary>
/// A test on a new phone: its own data folder and file server, and the device it starts.
/// </summary>
public abstract class DeviceTest : IDisposable
{
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "bravania-tests", Guid.NewGuid().ToString("N"));
    protected readonly FileServer Files = new();
    readonly List<Device> devices = new();

    protected Device Start(params string[] args) => Start(new Dictionary<string, string>(), args);

    protected Device Start(Dictionary<string, string> environment, params string[] args)
    {
        var device = new Device(Folder, environment, args);
        devices.Add(device);
        return device;
    }

    /// <summary>
    /// Adds a link from Home's Add file page with Start or Add to queue.
    /// </summary>
    protected static void AddFile(Device device, string link, string button)
    {
        device.Click(".div-header-buttons", 2);
        device.Input(".div-addfile-link input", link);
        device.Until(() => device.Find(".div-addfile-name input").GetAttribute("value") != "", 10, "the file name");
        device.Click(".div-addfile-button", button == "Start" ? 1 : 2);
        device.Until(() => device.Style(".div-addfile-background") == "display:none;", 20, "the add-file page to close");
    }

    protected static void Tab(Device device, string name)
    {
        device.Click(".div-body-button", Array.IndexOf(["Files", "Downloads", "Queue"], name));
    }

    /// <summary>
    /// One of the buttons Home shows for the selected rows, by its place from the left.
    /// </summary>
    protected static void Middle(Device device, int index)
    {
        device.Click(".div-middle > div", index);
    }

    protected static void OrderBy(Device device, string order)
    {
        new OpenQA.Selenium.Interactions.Actions(device.Screen).MoveToElement(device.Find(".div-sort")).Perform();
        device.Click($".div-dropdown-item:nth-child({Array.IndexOf(["Name", "", "Size", "", "Date", "", "Progress"], order) + 1})");
    }

    /// <summary>
    /// Turns the Setting page's start (0) or stop (1) clock on at the time given, then goes home.
    /// </summary>
    protected static void SetClock(Device device, int clock, DateTime time)
    {
        device.Click(".div-header-buttons", 0);
        device.Click(".div-checkbox", clock);
        device.Until(() => device.Find(".div-checkbox", clock).GetDomAttribute("class").Contains("checked"));
        device.Input($".div-setting-item:nth-of-type({clock + 1}) input", time.ToString("HH:mm"), "change");
        Thread.Sleep(500);
        device.Click(".div-back");
        device.Find(".div-home-body");
    }

    public virtual void Dispose()
    {
        foreach (var device in devices)
            device.Dispose();
        Files.DisposeAsync().AsTask().Wait();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
