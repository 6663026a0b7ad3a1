/*
 * Tests the queue timer, which starts and stops queue downloads at set times. Each test queues one
 * file, sets clock 0, clock 1 or both through SetClock, and starts the queue from its tab. It then
 * waits on the timer's notification text, the files in storage or the cache, and the file server's
 * request log. EarlyInTheMinute picks a moment at least 15 seconds before the next minute, so a
 * time set a minute ahead cannot be reached while the test is still setting up.
 */
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The queue timer: its start and stop clocks, and its notification's buttons.
/// </summary>
public class TimerTests : DeviceTest
{
    /// <summary>
    /// Leaves at least 15 seconds of the minute, so a clock set a minute ahead is not reached at
    /// once.
    /// </summary>
    static DateTime EarlyInTheMinute()
    {
        // At 12:00:50, for example, it sleeps until the seconds drop back below 46, which happens
        // right after 12:01:00.
        while (DateTime.Now.Second > 45)
            Thread.Sleep(1000);
        return DateTime.Now;
    }

    [Fact]
    public void With_a_start_time_a_minute_ahead_the_queue_waits_for_that_minute()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/t/later.zip", 2000), "Add to queue");
        var start = EarlyInTheMinute().AddMinutes(1);
        SetClock(device, 0, start);
        Tab(device, "Queue");
        device.Click(".div-start-stop-queueservice");

        // The notification shows the start time as hours and minutes separated by " : ".
        device.Until(() => device.Notifications().Contains($"Queue timer Download will start at {start:HH} : {start:mm}"), 15);
        Assert.Empty(Files.Requests);
        device.Until(() => File.Exists(device.Storage("Download", "later.zip")), 90);
        // The clock works to the minute: a start of 10:31:20 is reached at 10:31:00, so the
        // seconds are removed before comparing.
        Assert.True(DateTime.Now >= start.AddSeconds(-start.Second));
    }

    [Fact]
    public void With_a_stop_time_the_download_stops_at_that_minute()
    {
        var device = Start().AtHome();
        // 20,000,000 bytes at a rate of 50,000 is 400 times the rate, far longer than the
        // one-minute window.
        AddFile(device, Files.Url("/t/long.bin", 20000000, rate: 50000), "Add to queue");
        var stop = EarlyInTheMinute().AddMinutes(1);
        SetClock(device, 1, stop);
        Tab(device, "Queue");
        device.Click(".div-start-stop-queueservice");
        device.Until(() => device.Notifications().Contains($"Download will stop at {stop:HH} : {stop:mm}"), 15);

        // Waits until the current minute is no longer the one before the stop minute, which means
        // the stop minute has been reached.
        device.Until(() => DateTime.Now.Minute != stop.AddMinutes(-1).Minute, 90);
        device.Until(() => !device.Notifications().Contains("long.bin"), 15);
        long stopped = new FileInfo(Directory.GetFiles(device.Cache()).Single()).Length;
        Thread.Sleep(3000);
        // The partial file keeps the same size for three seconds, so the download really stopped.
        Assert.Equal(stopped, new FileInfo(Directory.GetFiles(device.Cache()).Single()).Length);
    }

    [Fact]
    public void A_window_that_crosses_midnight_is_open_after_its_start_time()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/t/night.zip", 2000), "Add to queue");
        var now = EarlyInTheMinute();
        // If it is now 22:10, the window runs from 22:09 through midnight to 22:08 the next day,
        // so the current time is inside it.
        SetClock(device, 0, now.AddMinutes(-1));
        SetClock(device, 1, now.AddMinutes(-2));
        Tab(device, "Queue");
        device.Click(".div-start-stop-queueservice");

        device.Until(() => File.Exists(device.Storage("Download", "night.zip")), 30);
    }

    [Fact]
    public void The_timer_notification_starts_the_waiting_queue_and_stops_it()
    {
        var device = Start().AtHome();
        AddFile(device, Files.Url("/t/now.zip", 600000, rate: 100000), "Add to queue");
        SetClock(device, 0, EarlyInTheMinute().AddMinutes(30));
        Tab(device, "Queue");
        device.Click(".div-start-stop-queueservice");
        // With a start time 30 minutes away, the queue waits and its notification offers three
        // buttons.
        device.Until(() => device.Notifications().Contains("buttons: Fentefen_Setting Fentefen_Cancel Fentefen_Start"), 15);

        var tapped = DateTime.Now;
        device.Console("tap 3000 Fentefen_Start");
        device.WaitForText("Downloading ...", ".div-queue");
        device.Console("tap 3000 Fentefen_Cancel");
        device.WaitForText("Start queue", ".div-middle-buttons");
        // Cancel stops the running download and removes the timer's notification, before the file
        // could finish.
        Assert.DoesNotContain("Queue timer", device.Notifications());
        Assert.False(File.Exists(device.Storage("Download", "now.zip")));

        // With the start clock on, Start saved the time it was tapped as the start time.
        device.Click(".div-header-buttons", 0);
        // The tap can happen in the minute after tapped was read, so either minute is accepted.
        device.Until(() => new[] { tapped, tapped.AddMinutes(1) }.Any(t => t.ToString("HH:mm") == device.Find("input[type=time]").GetDomProperty("value")), 10, "the tapped start time");
    }
}
