/*
 * Drives the Add list page. Links go in through the device's clipboard command and the page's
 * paste button, then appear as rows that are started, queued, swiped away or cleared. Paste is the
 * shared helper: it sets the clipboard to the space-joined links and then clicks paste. The checks
 * read row titles from the page and files from the device's storage folders.
 */
using OpenQA.Selenium.Interactions;
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The Add list page: pasting links, swipe to delete, Clear, Start, Add to queue and the cap.
/// </summary>
public class AddListTests : DeviceTest
{
    /// <summary>
    /// Returns the device so a caller can keep using it; the links arrive in the clipboard as one
    /// space-separated string.
    /// </summary>
    Device Paste(Device device, params string[] links)
    {
        device.Console("clipboard set " + string.Join(" ", links));
        device.Click(".div-paste");
        return device;
    }

    [Fact]
    public void Pasted_links_are_listed_a_swiped_one_is_deleted_and_Start_downloads_the_rest()
    {
        var device = Start().AtHome();
        device.Click(".div-header-buttons", 3);
        Paste(device, Files.Url("/l/one.txt", 1000), Files.Url("/l/two.mp3", 2000), Files.Url("/l/three.jpg", 3000));
        // Row titles keep the order the links were pasted in.
        device.Until(() => device.Texts(".div-item-detail h2").SequenceEqual(["one.txt", "two.mp3", "three.jpg"]));

        var item = device.Find(".div-item-detail", 1);
        // Presses 10 px inside the row's left edge, since the offset counts from its centre, then
        // drags right in three quarter-width steps. With a 400 px row the press lands 190 px left
        // of centre and each step moves 100 px, and the page takes the drag as a delete swipe.
        new Actions(device.Screen).MoveToElement(item, -item.Size.Width / 2 + 10, 0).ClickAndHold()
            .MoveByOffset(item.Size.Width / 4, 0).MoveByOffset(item.Size.Width / 4, 0).MoveByOffset(item.Size.Width / 4, 0).Release().Perform();
        device.Until(() => device.Texts(".div-item-detail h2").SequenceEqual(["one.txt", "three.jpg"]));

        device.Click(".div-addlist-button", 1);
        device.WaitForText("2 files");
        Assert.True(File.Exists(device.Storage("Download", "one.txt")));
        Assert.True(File.Exists(device.Storage("Pictures", "three.jpg")));
        // The swiped two.mp3 was never downloaded, so no Music file exists.
        Assert.False(File.Exists(device.Storage("Music", "two.mp3")));
    }

    [Fact]
    public void Add_to_queue_queues_them_Clear_empties_the_list_and_past_45_links_are_refused()
    {
        var device = Start().AtHome();
        device.Click(".div-header-buttons", 3);
        Paste(device, Files.Url("/q/a.zip", 1000), Files.Url("/q/b.zip", 1000));
        device.Until(() => device.Count(".div-item-detail") == 2);
        // Button 2 on this page is Add to queue.
        device.Click(".div-addlist-button", 2);
        device.WaitForText("2 items");

        device.Click(".div-header-buttons", 3);
        // Forty-five links fill the list to its cap; the forty-sixth paste below is refused with
        // an alert and the count stays 45.
        Paste(device, Enumerable.Range(1, 45).Select(i => Files.Url($"/many/{i}.bin", 10)).ToArray());
        device.Until(() => device.Count(".div-item-detail") == 45);
        Paste(device, Files.Url("/many/46.bin", 10));
        device.WaitForText("There are too many links in the list", ".div-alert");
        Assert.Equal(45, device.Count(".div-item-detail"));
        device.Click(".div-clear");
        device.Until(() => device.Count(".div-item-detail") == 0);
    }
}
