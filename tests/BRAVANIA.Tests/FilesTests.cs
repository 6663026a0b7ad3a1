/*
 * Adds two files from Home, then acts on one row of the Files tab. A tap opens the file through
 * the device's launcher, and a long press selects it. Home's middle buttons then show its folder,
 * copy its link and delete it.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The Files tab.
/// </summary>
public class FilesTests : DeviceTest
{
    [Fact]
    public void A_file_opens_shows_its_folder_copies_its_link_and_is_deleted_with_its_file()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/f/song.mp3", 5000), "Start");
        AddFile(device, Files.Url("/f/clip.mp4", 4000), "Start");
        device.WaitForText("2 files");
        // Sorting by name fixes the row order, so index 1 is song.mp3.
        OrderBy(device, "Name");
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(["clip.mp4", "song.mp3"]));

        device.Tap(".div-file", 1);
        device.WaitForOutput("[launcher] open file " + device.Storage("Music", "song.mp3"));
        device.LongPress(".div-file", 1);
        Middle(device, 2);
        device.WaitForText("> Music > song.mp3", ".div-alert");
        Middle(device, 1);
        device.Console("clipboard show");
        device.WaitForOutput("[clipboard] " + Files.Url("/f/song.mp3", 5000));
        Middle(device, 0);
        device.Click(".div-deletefile button", 0);

        device.WaitForText("1 file", ".div-body-buttons");
        // Deleting the row removes only song.mp3's stored file.
        Assert.False(File.Exists(device.Storage("Music", "song.mp3")));
        Assert.True(File.Exists(device.Storage("Movies", "clip.mp4")));
        device.Until(() => device.Texts(".div-file .h1-title").SequenceEqual(["clip.mp4"]));
    }
}
