/*
 * Checks the search page, which searches finished files, single downloads and the queue at the
 * same time. Two files are downloaded, a missing link is started and one link is queued. A search
 * for "alpha" must then return one hit from each list, each with its own label. The hits are
 * sorted, one link is copied, and all three are deleted. A second search by link text confirms
 * that links are matched too, and the counts on home confirm what was removed.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// Search across single downloads, the queue and the files.
/// </summary>
public class SearchTests : DeviceTest
{
    [Fact]
    public void Search_finds_names_and_links_in_all_three_lists_copies_and_deletes_each_kind()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/s/alpha.txt", 9000), "Start");
        AddFile(device, Files.Url("/s/beta.txt", 1000), "Start");
        device.WaitForText("2 files");
        // This link points to a missing file, so it stays among the single downloads and never
        // becomes a file.
        AddFile(device, Files.Missing("alpha-gone.zip"), "Start");
        AddFile(device, Files.Url("/s/ALPHA-queued.iso", 5000), "Add to queue");
        device.Click(".div-header-buttons", 1);

        device.Input(".div-search input", "alpha");
        device.Click(".div-search svg");
        // The search ignores case, so ALPHA-queued.iso also matches.
        device.Until(() => device.Count(".div-file") == 3);
        Assert.Contains("This file is in your queue", device.Text(".div-body-body"));
        Assert.Contains("This file is in your default downloads", device.Text(".div-body-body"));
        Assert.Contains("This file has been downloaded", device.Text(".div-body-body"));
        OrderBy(device, "Name");
        // The expected Name order comes from .NET's default string comparer applied to the three
        // titles.
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(new[] { "ALPHA-queued.iso", "alpha-gone.zip", "alpha.txt" }.Order()));
        OrderBy(device, "Size");
        device.Until(() => device.Texts(".div-file .h1-title").First() == "alpha.txt");

        device.Tap(".div-file", 0);
        Middle(device, 1);
        device.WaitForText("Link copied to your clipboard", ".div-alert");
        device.Console("clipboard show");
        device.WaitForOutput("[clipboard] " + Files.Url("/s/alpha.txt", 9000));
        device.LongPress(".div-file", 1);
        device.Tap(".div-file", 2);
        Middle(device, 1);
        device.Until(() => device.Count(".div-file.selected") == 3);
        Middle(device, 0);
        device.Click(".div-deletefile button", 0);
        device.Until(() => device.Count(".div-file") == 0);
        // Deleting the finished file from search also removes it from storage.
        Assert.False(File.Exists(device.Storage("Download", "alpha.txt")));

        // "/s/beta" appears only in the link, so this hit shows that links are searched as well as
        // names.
        device.Input(".div-search input", "/s/beta");
        device.Click(".div-search svg");
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(["beta.txt"]));
        device.Console("back");
        device.WaitForText("1 file", ".div-body-buttons");
        // Back on home, only beta.txt remains. The single download and queue counts show that the
        // failed and queued hits were deleted too.
        Assert.Equal(["1 file", "No item", "No file"], device.Texts(".div-body-button p"));
    }
}
