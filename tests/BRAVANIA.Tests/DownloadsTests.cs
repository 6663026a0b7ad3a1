/*
 * Runs downloads through the device's UI and checks them in the rows of the Downloads tab, in the
 * device's notification list and console, and in the FileServer's request log. Rows are read as
 * text, and a row is selected by Tap before Middle clicks one of Home's action buttons by its
 * place. Slow server rates keep a download running long enough to act on it mid-transfer.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// Single downloads on the Downloads tab, run by DefaultDownloaderService.
/// </summary>
public class DownloadsTests : DeviceTest
{
    const string Row = ".div-download";

    /// <summary>
    /// Each row's whole text, in page order.
    /// </summary>
    string[] Rows(Device device) => device.Texts(Row);

    [Fact]
    public void Two_links_download_at_once_with_progress_and_land_in_their_folders_by_type()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/a/song.mp3", 400000, rate: 100000), "Start");
        AddFile(device, Files.Url("/b/photo.png", 400000, rate: 100000), "Start");
        Tab(device, "Downloads");

        // Both rows must show speed and time left at the same moment; at 100000 bytes a second a
        // 400000-byte file runs about four seconds.
        device.Until(() => Rows(device).Count(r => r.Contains("Downloading ...") && r.Contains("KB/s") && r.Contains("left")) == 2);
        var notifications = device.Notifications();
        Assert.Contains("[ManualDownload] (", notifications);
        Assert.Contains("Fentefen_Title: song.mp3", notifications);
        Assert.Contains("Fentefen_Title: photo.png", notifications);

        device.WaitForText("2 files", seconds: 30);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Music", "song.mp3")), 400000));
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Pictures", "photo.png")), 400000));
        // Each finished download leaves one completed notification.
        Assert.Equal(2, device.Notifications().Split('\n').Count(l => l.Contains("Download completed")));
        Tab(device, "Files");
        device.Until(() => device.Texts(".div-file .h1-title").Order().SequenceEqual(["photo.png", "song.mp3"]));
    }

    [Fact]
    public void Pause_and_Stop_keep_the_partial_file_and_Start_resumes_it_by_byte_range()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/big.zip", 600000, rate: 100000), "Start");
        Tab(device, "Downloads");
        device.WaitForText("Downloading ...", Row);
        device.Tap(Row);

        // On this tab button 5 pauses the selected row, 4 stops it and 6 starts it.
        Middle(device, 5);
        device.WaitForText("Pause", Row);
        // The partial file is the only file in the app cache, and its length is the offset the
        // resume should request.
        long paused = new FileInfo(Directory.GetFiles(device.Cache()).Single()).Length;
        // A paused download has no notification.
        Assert.DoesNotContain("big.zip", device.Notifications());
        // The row shows the service's Pause at once, while the page's own pause saves it 350 ms
        // later; Start follows that save, as it does Stop's below.
        Thread.Sleep(1000);
        Middle(device, 6);
        device.WaitForText("Downloading ...", Row);
        Middle(device, 4);
        device.WaitForText("Stoped", Row);
        Thread.Sleep(1000);
        Middle(device, 6);

        device.WaitForText("1 file", seconds: 30);
        // Parses each request's Range start, so "/big.zip bytes=300000-" gives 300000.
        var ranges = Files.Requests.Select(r => long.Parse(r.Split("bytes=")[1].TrimEnd('-'))).ToArray();
        // Three requests: the first start, the resume after Pause, and the resume after Stop,
        // which begins further into the file.
        Assert.Equal(3, ranges.Length);
        Assert.Equal(0, ranges[0]);
        Assert.Equal(paused, ranges[1]);
        Assert.True(ranges[2] > ranges[1]);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Download", "big.zip")), 600000));
    }

    [Fact]
    public void A_link_that_answers_404_shows_its_error_and_without_network_Start_is_refused()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Missing("gone.pdf"), "Start");
        Tab(device, "Downloads");
        device.WaitForText("Error", Row);
        device.WaitForText("(404) Not Found", Row);

        // The console command that reports to the app that there is no network.
        device.Console("network off");
        device.Tap(Row);
        Middle(device, 6);
        device.WaitForText("Please check your internet connection", ".div-alert");
        // The refused Start leaves the row in its error state.
        Assert.Contains("Error", device.Text(Row));
    }

    [Fact]
    public void A_deleted_download_stays_deleted_when_the_next_one_takes_its_id_and_fails()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Missing("four.bin"), "Start");
        Tab(device, "Downloads");
        device.WaitForText("(404) Not Found", Row);
        device.Tap(Row);
        // Button 0 deletes the selected row, and the dialog's first button confirms it.
        Middle(device, 0);
        device.Click(".div-deletefile button", 0);
        device.WaitForText("No file yet", ".div-body-body");

        // The next failure comes while another tab shows, after the Downloads rows are dropped.
        Tab(device, "Files");
        AddFile(device, Files.Missing("five.bin"), "Start");
        // The logged request shows this download has run; the extra second lets its failure reach
        // the app before the tab is shown.
        device.Until(() => Files.Requests.Any(r => r.StartsWith("/404/five.bin")));
        Thread.Sleep(1000);
        Tab(device, "Downloads");
        // Only the new failure shows, so the deleted row was not brought back when the id was
        // reused.
        device.Until(() => Rows(device).Length == 1 && Rows(device)[0].StartsWith("five.bin") && Rows(device)[0].Contains("(404) Not Found"));
        Assert.DoesNotContain("four.bin", device.Text(".div-body-body"));
    }

    [Fact]
    public void A_download_waits_while_the_network_is_off_and_goes_on_when_it_is_back()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/slow.iso", 600000, rate: 100000), "Start");
        Tab(device, "Downloads");
        device.WaitForText("Downloading ...", Row);

        device.Console("network off");
        // Losing the network moves the row to Waiting and posts a waiting notification.
        device.WaitForText("Waiting ...", Row);
        Assert.Contains("slow.iso Waiting for network...", device.Notifications());
        device.Console("network on");
        // The 40 s covers the wait plus the rest of the six-second transfer of 600000 bytes at
        // 100000 a second.
        device.WaitForText("1 file", seconds: 40);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("Download", "slow.iso")), 600000));
    }

    [Fact]
    public void A_selected_download_is_renamed_its_link_copied_and_it_is_sent_to_the_queue_or_deleted()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/first.zip", 600000, rate: 50000), "Start");
        AddFile(device, Files.Url("/second.zip", 600000, rate: 50000), "Start");
        Tab(device, "Downloads");
        device.Until(() => Rows(device).Length == 2);

        device.Tap(Row, 0);
        // Button 2 copies the link, 3 renames the row and 1 sends it to the queue.
        Middle(device, 2);
        device.WaitForText("Link copied to your clipboard", ".div-alert");
        device.Console("clipboard show");
        // The clipboard holds the exact link that was added, query included.
        device.WaitForOutput("[clipboard] " + Files.Url("/first.zip", 600000, rate: 50000));
        Middle(device, 3);
        device.Input(".div-renamefile-name input", "renamed");
        device.Click(".div-renamefile-button", 1);
        // The rename keeps the .zip type.
        device.Until(() => Rows(device)[0].StartsWith("renamed.zip"));
        // The rename is followed by a second request for first.zip, which is awaited here before
        // the send.
        device.Until(() => Files.Requests.Count(r => r.StartsWith("/first.zip")) == 2);
        Middle(device, 1);
        // The queue count among the tab buttons confirms the send.
        device.WaitForText("1 item", ".div-body-buttons");
        // The page reloads its rows after the send, and a tap before that reload is lost.
        Thread.Sleep(1000);
        // An alert's hide also clears a newer alert shown within its 5 s, so the copy's alert goes first.
        device.Until(() => device.Text(".div-alert") == "");

        device.Tap(Row, 0);
        Middle(device, 0);
        device.Click(".div-deletefile button", 0);
        device.WaitForText("Deleted successfuly", ".div-alert");
        device.WaitForText("No file yet", ".div-body-body");
        // Deleting the remaining row also removes its partial file from the cache.
        Assert.Empty(Directory.GetFiles(device.Cache()));
        Tab(device, "Queue");
        // The queued row keeps its new name.
        device.WaitForText("renamed.zip", ".div-body-body");
    }
}
