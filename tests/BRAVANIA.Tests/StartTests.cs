/*
 * Covers what happens before the home screen: the first-run tour, the storage permission request
 * and a link shared into the app. Each test starts a device in its own folder. Some reuse the
 * folder, so a later start sees the settings file and permission state left by an earlier one.
 * Storage permission is granted from the device console, and the test checks which Android prompt
 * appeared for the SDK level in use.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The start, the first-run tour, the storage permission and a link shared into the app.
/// </summary>
public class StartTests : DeviceTest
{
    [Fact]
    public void The_phone_starts_the_app_on_the_first_run_tour()
    {
        var device = Start();

        // The device prints the address of the page it serves, built from its own port.
        Assert.Contains($"open http://127.0.0.1:{device.Port}/ in a browser", device.Output);
        device.WaitForText("Welcome to BRAVANIA");
        // Showing the tour does not yet create the settings file.
        Assert.False(File.Exists(device.AppFile("ApplicationSetting.fentefen")));
    }

    [Fact]
    public void The_tour_goes_next_back_and_done_saves_its_settings_and_asks_for_storage()
    {
        var device = Start();
        device.Click(".div-footer button");
        device.WaitForText("It's kind of tutorial!");
        // Back on the second tour page returns to the first page instead of closing the app.
        device.Console("back");
        device.WaitForText("Hello dear!");
        device.Click(".div-footer button");
        device.WaitForText("It's kind of tutorial!");
        device.Click(".div-footer button");

        device.WaitForText("Wait a minute!");
        // Finishing the tour writes the settings file.
        Assert.True(File.Exists(device.AppFile("ApplicationSetting.fentefen")));
        Assert.Equal("Get permission", device.Find(".div-footer input").GetAttribute("value"));
    }

    [Fact]
    public void Back_on_the_tour_and_on_the_permission_page_closes_the_app()
    {
        var device = Start();
        device.WaitForText("Hello dear!");
        device.Console("back");
        device.WaitForOutput("the app's activity finished");

        // Reaching home in the same folder completes the tour. Deleting storage-allowed takes away
        // the permission again, so the next start stops at the permission page.
        var again = new Device(Folder).AtHome();
        again.Dispose();
        File.Delete(Path.Combine(Folder, "storage-allowed"));
        var second = Start();
        second.WaitForText("Wait a minute!");
        second.Console("back");
        second.WaitForOutput("the app's activity finished");
    }

    [Fact]
    public void Get_permission_opens_the_settings_screen_and_allowing_it_goes_home()
    {
        var device = Start();
        device.Click(".div-view1 button");
        device.Click(".div-footer input");
        // On the default SDK, the request opens the all-files-access settings screen for the app's
        // package.
        device.WaitForOutput("Settings > All files access > package:com.fentefen.bravania");
        device.Console("allow");

        device.WaitForText("Downloads");
        // Home starts with empty counts for files, single downloads and the queue.
        Assert.Equal(["No file", "No item", "No file"], device.Texts(".div-body-button p"));
    }

    [Fact]
    public void Below_Android_11_the_storage_permission_is_asked_and_files_go_to_the_BRAVANIA_folders()
    {
        var device = Start("--sdk", "29");
        device.Click(".div-view1 button");
        device.Click(".div-footer input");
        device.WaitForOutput("android.permission.WRITE_EXTERNAL_STORAGE?");
        device.Console("allow");
        device.WaitForText("Downloads");

        AddFile(device, Files.Url("/song.mp3", 3000), "Start");
        device.WaitForText("1 file");
        // At SDK 29, an .mp3 file is saved under BRAVANIA/Music and not under Download.
        Assert.True(FileServer.IsContent(File.ReadAllBytes(device.Storage("BRAVANIA", "Music", "song.mp3")), 3000));
    }

    [Fact]
    public void A_link_shared_into_the_app_opens_add_file_with_it()
    {
        var link = Files.Url("/shared/report.pdf", 1000);
        // Reaching home once first skips the tour, so the shared link goes straight to the
        // add-file dialog.
        new Device(Folder).AtHome().Dispose();
        var device = Start("--share", link);

        device.Until(() => device.Style(".div-addfile-background") == "display:grid;");
        Assert.Equal(link, device.Find(".div-addfile-link input").GetAttribute("value"));
        // The name field is filled with the last part of the link's path.
        device.Until(() => device.Find(".div-addfile-name input").GetAttribute("value") == "report.pdf");
    }
}
