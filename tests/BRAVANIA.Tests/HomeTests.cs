/*
 * Drives the app's home screen through a device wrapper and checks what the page shows. The first
 * test counts finished files, single downloads and queued items, then sorts the file list. The
 * second opens and closes the What's new notes and checks that its dot stays cleared after a
 * restart. The third presses back repeatedly to close a dialog, then leave selection mode, then
 * close the app.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// Home's tabs, counts and order, and What's new.
/// </summary>
public class HomeTests : DeviceTest
{
    [Fact]
    public void The_tabs_show_their_lists_and_counts_and_the_lists_follow_the_order()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/b-big.txt", 9000), "Start");
        AddFile(device, Files.Url("/a-small.txt", 1000), "Start");
        AddFile(device, Files.Url("/c-queued.zip", 1000), "Add to queue");

        device.WaitForText("2 files");
        Assert.Equal(["2 files", "No item", "1 item"], device.Texts(".div-body-button p"));
        OrderBy(device, "Name");
        // Sorting by Name puts a-small before b-big; sorting by Size puts the 9000-byte b-big
        // before the 1000-byte a-small, so the largest comes first.
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(["a-small.txt", "b-big.txt"]));
        OrderBy(device, "Size");
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(["b-big.txt", "a-small.txt"]));
        Assert.Equal(0, device.Count(".div-dropdown-item:nth-child(7)"));

        Tab(device, "Queue");
        device.WaitForText("c-queued.zip", ".div-body-body");
        Assert.Contains("Start queue", device.Text(".div-middle-buttons"));
        Tab(device, "Downloads");
        device.WaitForText("No file yet", ".div-body-body");
        Assert.Equal(1, device.Count(".div-dropdown-item:nth-child(7)"));
    }

    [Fact]
    public void Whats_new_opens_and_closes_its_notes_opens_the_browser_and_clears_the_dot()
    {
        var device = Start().AtHome();
        // The dot is a span in the header, so a count of 1 means What's new has not been read yet.
        device.Until(() => device.Count(".div-header-buttons span") == 1, 10, "the What's new dot");
        device.Click(".div-header-buttons", 4);
        // The open height is recorded so the collapse and re-expand can each be checked against
        // it.
        int open = device.Find(".div-item").Size.Height;
        device.Click(".div-item > div");
        device.Until(() => device.Find(".div-item").Size.Height < open);
        device.Click(".div-item > div");
        device.Until(() => device.Find(".div-item").Size.Height == open);
        device.Click(".div-version button");
        device.WaitForOutput("[browser] open https://vendor.example/windows/bravania");
        // These fixed sleeps give the app time to settle, because a single Assert does not retry
        // the way Until does.
        Thread.Sleep(2000);

        device.Console("back");
        device.WaitForText("Downloads");
        Thread.Sleep(2000);
        Assert.Equal(0, device.Count(".div-header-buttons span"));
        device.Dispose();
        // A fresh start in the same folder shows that the cleared dot was saved, not just hidden
        // on the page.
        var again = Start();
        again.WaitForText("Downloads");
        Thread.Sleep(2000);
        Assert.Equal(0, again.Count(".div-header-buttons span"));
    }

    [Fact]
    public void Back_closes_a_dialog_then_leaves_selection_mode_then_closes_the_app()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/one.txt", 100), "Start");
        AddFile(device, Files.Url("/two.txt", 100), "Start");
        device.WaitForText("2 files");
        device.Click(".div-header-buttons", 3);
        device.Console("back");
        // The first back only has to hide the add-list dialog.
        device.Until(() => device.Style(".div-addlist-background") == "display:none;");
        device.LongPress(".div-file", 0);
        Middle(device, 0);
        device.Until(() => device.Style(".div-deletefile-background") == "display:grid;");
        device.Console("back");
        device.Until(() => device.Style(".div-deletefile-background") == "display:none;");
        // After the delete dialog closes, the long-pressed row is still selected.
        Assert.Equal(1, device.Count(".div-file.selected"));

        device.Console("back");
        device.Until(() => device.Count(".div-file-item.selectionmode") == 0);
        device.Console("back");
        device.WaitForOutput("the app's activity finished");
        // Both downloaded files are still on disk, so none of the back presses deleted anything.
        Assert.Equal(2, Directory.GetFiles(device.Storage("Download")).Length);
    }
}
