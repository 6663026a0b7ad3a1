/*
 * Tests the Setting page, opened with header button 0. The clock tests save two times, restart the
 * app in the same folder and read the values back. One test overwrites the settings file with a
 * damaged version and checks that the app still starts. Another fills the cache with a paused
 * download and an unrelated file, then clears the cache. The bug-report test runs a separate
 * report server process, sends one report while it is up and one after it is killed.
 */
using System.Diagnostics;
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The Setting page: the queue clocks, cleaning the cache and reporting a bug.
/// </summary>
public class SettingTests : DeviceTest
{
    [Fact]
    public void The_clocks_are_saved_and_read_back_after_a_restart()
    {
        var device = Start().AtHome();
        SetClock(device, 0, DateTime.Today.AddHours(7).AddMinutes(5));
        SetClock(device, 1, DateTime.Today.AddHours(23).AddMinutes(40));
        device.Dispose();

        var again = Start();
        again.Click(".div-header-buttons", 0);
        again.Until(() => again.Count(".div-checkbox.checked") == 2);
        Assert.Equal(["07:05", "23:40"], again.Screen.FindElements(OpenQA.Selenium.By.CssSelector("input[type=time]")).Select(e => e.GetDomProperty("value")));
        again.Console("back");
        // The What's new dot is still shown after the restart, because its notes were never
        // opened.
        again.Until(() => again.Count(".div-header-buttons span") == 1, 10, "the What's new dot");
    }

    [Fact]
    public void A_damaged_settings_file_keeps_what_it_holds_and_the_app_goes_on()
    {
        var device = Start().AtHome();
        device.Dispose();
        // BinaryWriter writes each string with a length prefix. The last field is not a number, so
        // reading the file should fail part way through.
        using (var writer = new BinaryWriter(File.Create(device.AppFile("ApplicationSetting.fentefen"))))
        {
            foreach (var field in new[] { "FENTEFEN", "Fentefen Download Manager", "Application setting file", "11", "True", "seven" })
                writer.Write(field);
        }

        var again = Start();
        again.Find(".div-home-body");
        // Waits a few seconds so that a crash after the first page load would still show up in
        // Exited.
        Thread.Sleep(3000);
        Assert.False(again.Exited);
        again.Click(".div-header-buttons", 0);
        // One checked box shows that the values read before the bad field were kept.
        again.Until(() => again.Count(".div-checkbox.checked") == 1);
    }

    [Fact]
    public void Clear_deletes_only_the_cache_files_that_no_item_names()
    {
        var device = Start().AtHome();
        // The file is large compared with its rate, so it is still downloading when it is paused.
        AddFile(device, Files.Url("/c/paused.zip", 600000, rate: 100000), "Start");
        Tab(device, "Downloads");
        device.WaitForText("Downloading ...", ".div-download");
        device.Tap(".div-download");
        Middle(device, 5);
        device.WaitForText("Pause", ".div-download");
        // The paused download leaves exactly one partial file in the cache. Single throws if there
        // is any other file.
        var partial = Directory.GetFiles(device.Cache()).Single();
        File.WriteAllText(device.Cache("left-over.fentefen"), "orphan");

        device.Click(".div-header-buttons", 0);
        device.Click(".div-setting-item", 2);
        device.WaitForText("Useless cache files cleared", ".div-alert");
        // The partial file survives because a download item still names it, while the orphan file
        // is deleted.
        Assert.Equal([partial], Directory.GetFiles(device.Cache()));
    }

    [Fact]
    public void A_report_reaches_the_server_and_shows_its_answer_and_with_the_server_down_the_failure()
    {
        int port = Device.FreePort();
        var reports = Path.Combine(Folder, "reports.jsonl");
        Directory.CreateDirectory(Folder);
        // The server writes each report it receives as one line in the reports file.
        using var server = Process.Start(new ProcessStartInfo("dotnet", [Device.Program("BugReportServer"), "--urls", $"http://127.0.0.1:{port}", "--reports", reports])
        {
            RedirectStandardOutput = true
        })!;
        // Reading the first output line blocks until the server says it is listening, so the app's
        // report cannot arrive too early.
        Assert.Contains("listening", server.StandardOutput.ReadLine());
        // The environment variable points the app's report URL at the local server.
        var device = Start(new Dictionary<string, string> { ["BRAVANIA_BUG_REPORT_URL"] = $"http://127.0.0.1:{port}/API/ReportABug" }).AtHome();
        device.Click(".div-header-buttons", 0);
        device.Click(".div-setting-item", 3);
        // The dialog clears its text when it opens, so typing waits for it to show.
        device.Until(() => device.Style(".div-report-bug-background") == "display:grid;");
        device.Input(".div-report-bug textarea", "The list jumps when I rename");
        // The 28 typed characters change the counter to 272, so this wait also proves the text
        // reached the app.
        device.WaitForText("272", ".p-text-length");
        device.Click(".btn-send");

        device.WaitForText("We received your report and we'll fix it immediately. Thank You", ".div-report-bug-background");
        // The server stored exactly one report, holding the application name and the typed text.
        Assert.Equal("{\"ApplicationName\":\"BRAVANIA\",\"Bug\":\"The list jumps when I rename\"}", File.ReadAllText(reports).Trim());
        device.Click(".div-report-bug:nth-child(2) .btn-send");
        Assert.Equal("display:none;", device.Style(".div-report-bug-background"));

        // Waiting for the exit makes sure the port is closed before the second send.
        server.Kill();
        server.WaitForExit();
        device.Click(".div-setting-item", 3);
        device.Until(() => device.Style(".div-report-bug-background") == "display:grid;");
        device.Input(".div-report-bug textarea", "Again");
        device.Click(".btn-send");
        device.WaitForText("Something went wrong. Please try again later", ".div-report-bug-background");
        device.Click(".div-report-bug .btn-cancel", 1);
        // Cancelling the error keeps the typed text in the box.
        Assert.Equal("Again", device.Find(".div-report-bug textarea").GetDomProperty("value"));
        device.Console("back");
        device.Until(() => device.Style(".div-report-bug-background") == "display:none;");
        // The second back leaves Settings and returns to the home screen.
        device.Console("back");
        device.WaitForText("Downloads");
    }
}
