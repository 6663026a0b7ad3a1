/*
 * Exercises the Queue tab, where queued links are reordered, started as a service and downloaded.
 * WithQueue queues each link from the home screen, then switches to the Queue tab and waits for
 * one row per link. The tests then act on rows by index through Tap, LongPress and the middle
 * buttons. They check the result in the row titles, in the file server's request log, or in the
 * files written to storage. On a tapped row the middle buttons move it up (0) or down (1), send it
 * to single downloads (3), rename it (4) and copy its link (5), while 2 opens delete. In selection
 * mode, 2 selects all and 0 deletes.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The Queue tab, run by QueueTimerService and QueueDownloaderService.
/// </summary>
public class QueueTests : DeviceTest
{
    const string Row = ".div-queue";

    /// <summary>
    /// Reads the titles of all queue rows from top to bottom. Every ordering assertion in this
    /// class is based on these titles.
    /// </summary>
    static string[] Names(Device device) => device.Texts(Row + " .h1-title");

    Device WithQueue(params string[] links)
    {
        var device = Start().AtHome();
        foreach (var link in links)
            AddFile(device, link, "Add to queue");
        Tab(device, "Queue");
        // Waits until each queued link has its own row before returning. Without this, the first
        // Tap could run against a partly built list.
        device.Until(() => Names(device).Length == links.Length);
        return device;
    }

    [Fact]
    public void The_queue_downloads_one_item_at_a_time_lowest_row_first_and_a_failed_item_goes_last()
    {
        var device = WithQueue(Files.Missing("broken.iso"), Files.Url("/q/second.zip", 300000, rate: 150000), Files.Url("/q/first.zip", 300000, rate: 150000));
        // Rows start in the order they were added: broken, second, first. Index 2 is therefore
        // first.zip, and each middle 0 moves it up by one row.
        device.Tap(Row, 2);
        Middle(device, 0);
        device.Until(() => Names(device).SequenceEqual(["broken.iso", "first.zip", "second.zip"]));
        Middle(device, 0);
        device.Until(() => Names(device).SequenceEqual(["first.zip", "broken.iso", "second.zip"]));
        // Middle 1 moves the selected row back down, so the next middle 0 returns first.zip to the
        // top.
        Middle(device, 1);
        device.Until(() => Names(device).SequenceEqual(["broken.iso", "first.zip", "second.zip"]));
        Middle(device, 0);
        device.Until(() => Names(device).SequenceEqual(["first.zip", "broken.iso", "second.zip"]));
        device.Tap(Row, 0);

        device.Click(".div-start-stop-queueservice");
        device.WaitForText("Stop queue", ".div-middle-buttons");
        device.WaitForText("Downloading ...", Row);
        device.Tap(Row, 2);
        Middle(device, 1);
        device.WaitForText("You can not change the priority while service is running", ".div-alert");
        // Waits up to 40 seconds until both good files are done, which shows as "2 files" on the
        // files tab.
        device.Until(() => device.Texts(Row).Count(r => r.Contains("Downloading ...")) <= 1 && device.Text(".div-body-buttons").Contains("2 files"), 40);
        // The failed item stays in the queue with its HTTP error, while the finished ones leave
        // it.
        device.Until(() => Names(device).SequenceEqual(["broken.iso"]) && device.Text(Row).Contains("(404) Not Found"));
        device.Click(".div-start-stop-queueservice");
        device.WaitForText("Start queue", ".div-middle-buttons");

        // Each logged request begins with its path. Distinct keeps the first sighting of each
        // path, so repeated requests for one file do not change the order.
        var order = Files.Requests.Where(r => r.StartsWith("/q/") || r.StartsWith("/404/")).Select(r => r.Split(' ')[0]).Distinct().ToArray();
        // first.zip was the top row, so it is fetched first, then broken.iso and then second.zip.
        Assert.Equal(["/q/first.zip", "/404/broken.iso", "/q/second.zip"], order);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Download", "first.zip")), 300000));
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Download", "second.zip")), 300000));
    }

    [Fact]
    public void A_queued_item_is_renamed_its_link_copied_sent_to_single_downloads_and_the_rest_deleted()
    {
        var device = WithQueue(Files.Url("/r/one.zip", 3000), Files.Url("/r/two.zip", 3000), Files.Url("/r/three.zip", 3000));
        device.Tap(Row, 0);
        Middle(device, 5);
        device.WaitForText("Link copied to your clipboard", ".div-alert");
        device.Console("clipboard show");
        // The clipboard holds the full link as it was queued.
        device.WaitForOutput("[clipboard] " + Files.Url("/r/one.zip", 3000));
        Middle(device, 4);
        device.Input(".div-renamefile-name input", "uno");
        device.Click(".div-renamefile-button", 1);
        // Only the base name is typed, and the row keeps its .zip extension.
        device.Until(() => Names(device)[0] == "uno.zip");
        Middle(device, 3);
        // Sending the renamed row to single downloads makes it appear on the files tab under its
        // new name.
        device.WaitForText("1 file", ".div-body-buttons");
        Assert.True(File.Exists(device.Storage("Download", "uno.zip")));

        device.LongPress(Row, 0);
        device.Tap(Row, 1);
        Middle(device, 2);
        // After uno.zip leaves, two rows remain, and select all marks both of them.
        device.Until(() => device.Count(Row + ".selected") == 2);
        Middle(device, 0);
        device.Click(".div-deletefile button", 0);
        device.WaitForText("No file in queue yet", ".div-body-body");
        // The third tab count reads "No file" once the queue is empty.
        device.Until(() => device.Texts(".div-body-button p")[2] == "No file");
    }

    [Fact]
    public void A_name_that_holds_its_extension_twice_loses_only_the_last_one_for_renaming()
    {
        var device = WithQueue(Files.Url("/n/backup.zip.zip", 10));
        device.Tap(Row, 0);
        Middle(device, 4);
        // For backup.zip.zip the input shows backup.zip, so only the last .zip is removed for
        // editing.
        device.Until(() => device.Find(".div-renamefile-name input").GetDomProperty("value") == "backup.zip");
        device.Click(".div-renamefile-button", 1);
        device.Until(() => device.Style(".div-renamefile-background") == "display:none;");
        // Confirming the unchanged name adds the extension back once, which leaves the original
        // name.
        Assert.Equal(["backup.zip.zip"], Names(device));
    }

    [Fact]
    public void An_item_added_after_a_delete_gets_an_id_of_its_own()
    {
        var device = WithQueue(Files.Url("/i/a.zip", 10), Files.Url("/i/b.zip", 10), Files.Url("/i/c.zip", 10));
        device.Tap(Row, 0);
        Middle(device, 2);
        device.Click(".div-deletefile button", 0);
        device.Until(() => Names(device).SequenceEqual(["b.zip", "c.zip"]));
        AddFile(device, Files.Url("/i/d.zip", 10), "Add to queue");
        AddFile(device, Files.Url("/i/e.zip", 10), "Add to queue");
        device.Until(() => Names(device).Length == 4);

        device.Tap(Row, 3);
        // Confirms that the tap at index 3 selected e.zip and not another row.
        Assert.Equal(["e.zip"], device.Texts(Row + ".selected .h1-title"));
        Middle(device, 2);
        device.Click(".div-deletefile button", 0);
        // Deleting e.zip leaves d.zip, which was added just before it, in place.
        device.Until(() => Names(device).SequenceEqual(["b.zip", "c.zip", "d.zip"]));
    }

    [Fact]
    public void Start_queue_offline_waits_for_the_network_then_downloads_the_lowest_row()
    {
        var device = WithQueue(Files.Url("/o/second.zip", 2000), Files.Url("/o/first.zip", 2000));
        device.Tap(Row, 1);
        Middle(device, 0);
        device.Until(() => Names(device)[0] == "first.zip");
        device.Tap(Row, 0);

        device.Console("network off");
        device.Click(".div-start-stop-queueservice");
        device.Until(() => device.Notifications().Contains("first.zip Waiting for network..."), 15);
        // While the network is off, the file server has received no request at all.
        Assert.Empty(Files.Requests);
        device.Console("network on");
        // second.zip is the last row, so once it exists on disk both downloads are done.
        device.Until(() => File.Exists(device.Storage("Download", "second.zip")), 30);
        Assert.Equal(["/o/first.zip", "/o/second.zip"], Files.Requests.Select(r => r.Split(' ')[0]));
    }

    [Fact]
    public void An_empty_queue_shows_its_notice()
    {
        var device = Start().AtHome();
        Tab(device, "Queue");
        device.Click(".div-start-stop-queueservice");

        device.Until(() => device.Notifications().Contains("There is no file in queue for download"), 15);
    }
}
