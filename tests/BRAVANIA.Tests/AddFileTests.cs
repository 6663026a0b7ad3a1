/*
 * Drives the Add file page of a started device through the browser and checks the results in the
 * device's storage folders and Home's counters. The first test puts a link in the device's
 * clipboard by console command and pastes it. It waits for the name field to fill from the link,
 * starts the download and checks the saved bytes against FileServer's content, then queues a
 * second link. The second test walks the page's refusal messages in turn, waiting for each message
 * to clear before the next check.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The Add file page: its checks, Start and Add to queue.
/// </summary>
public class AddFileTests : DeviceTest
{
    [Fact]
    public void A_pasted_link_gives_the_name_Start_downloads_it_and_Add_to_queue_queues_it()
    {
        var device = Start().AtHome();
        device.Console("clipboard set " + Files.Url("/photos/cat.png", 4000));
        // Header button 2 opens the Add file page, the same way AddFile in DeviceTest opens it.
        device.Click(".div-header-buttons", 2);
        device.Click(".div-addfile-paste");
        // The wait keeps the click from racing the page's own fill of the name, which here takes
        // the last path segment of the link.
        device.Until(() => device.Find(".div-addfile-name input").GetAttribute("value") == "cat.png");
        // Button 1 is Start; AddFile maps "Add to queue" to button 2.
        device.Click(".div-addfile-button", 1);
        device.WaitForText("1 file");
        // The .png type sends the file to Pictures, and IsContent checks both the 4000-byte length
        // and every byte.
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Pictures", "cat.png")), 4000));

        AddFile(device, Files.Url("/later/film.mkv", 4000), "Add to queue");
        // The queued link shows in Home's count as 1 item, not as a downloaded file.
        device.WaitForText("1 item");
        Tab(device, "Queue");
        device.WaitForText("film.mkv", ".div-body-body");
        device.WaitForText("In queue", ".div-body-body");
    }

    [Fact]
    public void The_checks_refuse_no_link_no_name_and_a_slash_and_a_bare_name_gets_file()
    {
        var device = Start().AtHome();
        device.Click(".div-header-buttons", 2);
        device.Click(".div-addfile-button", 1);
        device.WaitForText("Please write or paste a link", ".div-addfile");
        // Each error clears 2.5 s after it is set, also a newer one, so the next check waits for that.
        device.Until(() => !device.Text(".div-addfile").Contains("Please write or paste a link"));

        device.Input(".div-addfile-link input", Files.Url("/docs/notes", 500));
        device.Until(() => device.Find(".div-addfile-name input").GetAttribute("value") == "notes");
        device.Input(".div-addfile-name input", "");
        device.Click(".div-addfile-button", 1);
        device.WaitForText("Please enter a name for your file", ".div-addfile");
        device.Until(() => !device.Text(".div-addfile").Contains("Please enter a name for your file"));
        // No wait follows this refusal because the next click succeeds and closes the page.
        device.Input(".div-addfile-name input", "a/b");
        device.Click(".div-addfile-button", 1);
        device.WaitForText("File name is not availible", ".div-addfile");

        device.Input(".div-addfile-name input", "notes");
        device.Click(".div-addfile-button", 1);
        device.WaitForText("1 file");
        // With no extension in the name, the file is saved as notes.file under Download.
        Assert.True(File.Exists(device.Storage("Download", "notes.file")));
    }
}
