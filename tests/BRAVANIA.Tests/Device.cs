/*
 * Starts the device program under dotnet with its own data folder and a free port. It collects the
 * program's stdout and stderr lines into one locked list and opens a headless Chromium on the
 * program's page the first time Screen is used. Output waits poll that list and page waits poll
 * the browser. Both kinds go through Wait, which retries every 100 ms and treats WebDriver and
 * invalid-operation exceptions as not yet true. The path helpers map phone-style folders onto the
 * data folder, and Dispose quits the browser before killing the process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// The device program run as the README starts it, on a data folder and port of its own, with its
/// console on a pipe and a headless Chromium on its page, the phone's screen.
/// </summary>
public sealed class Device : IDisposable
{
    /// <summary>
    /// Five levels up from the test binaries' folder; Program takes this as the root holding the
    /// stubs folder.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));
    /// <summary>
    /// The name of the folder above the binaries' folder, which Program puts between bin and
    /// net10.0.
    /// </summary>
    static readonly string Build = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    readonly Process process;
    /// <summary>
    /// Every console line from both streams, in arrival order; the reader callbacks add to it on
    /// other threads, so each access takes its lock.
    /// </summary>
    readonly List<string> output = new();
    ChromeDriver? screen;

    public string DataFolder { get; }
    public int Port { get; }

    public Device(string dataFolder, params string[] args) : this(dataFolder, new Dictionary<string, string>(), args)
    {
    }

    public Device(string dataFolder, Dictionary<string, string> environment, params string[] args)
    {
        DataFolder = dataFolder;
        Port = FreePort();
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = dataFolder,
        };
        start.ArgumentList.Add(Program("Device"));
        // The data folder and port always come first, ahead of the caller's arguments.
        foreach (var arg in new[] { "--data", dataFolder, "--port", Port.ToString() }.Concat(args))
            start.ArgumentList.Add(arg);
        foreach (var (name, value) in environment)
            start.Environment[name] = value;
        // Created before the start because the folder is also the program's working directory.
        Directory.CreateDirectory(dataFolder);
        process = Process.Start(start)!;
        // A null Data marks the end of a stream and is stored as an empty line.
        process.OutputDataReceived += (o, e) => { lock (output) output.Add(e.Data ?? ""); };
        process.ErrorDataReceived += (o, e) => { lock (output) output.Add(e.Data ?? ""); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // The constructor returns only after the program reports its screen open, and the test
        // fails after 30 s otherwise.
        WaitForOutput("[screen] the app's screen: open");
    }

    public static string Program(string name) => Path.Combine(Root, "stubs", name, "bin", Build, "net10.0", name + ".dll");

    public static int FreePort()
    {
        // Port 0 makes the system choose a free port; it is read back from the bound endpoint and
        // the listener is then stopped.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public string Output
    {
        get
        {
            lock (output)
                return string.Join("\n", output);
        }
    }

    public bool Exited => process.HasExited;

    public string File(params string[] path) => Path.Combine([DataFolder, .. path]);
    /// <summary>
    /// The app's private files folder under the data folder; AtHome waits on the settings file
    /// there.
    /// </summary>
    public string AppFile(string name) => File("data", "com.fentefen.bravania", "files", name);
    /// <summary>
    /// The shared storage root, under which downloads land in type folders such as Music and
    /// Pictures.
    /// </summary>
    public string Storage(params string[] path) => File(["storage", "emulated", "0", .. path]);
    public string Cache(params string[] path) => File(["data", "com.fentefen.bravania", "cache", .. path]);

    /// <summary>
    /// A command typed into the device's console.
    /// </summary>
    public void Console(string command)
    {
        // Sent as one line on the program's standard input.
        process.StandardInput.WriteLine(command);
    }

    public string WaitForOutput(string text, int seconds = 30)
    {
        string? line = null;
        // Searches all output, not only lines after the call, and returns the last match, so an
        // older line with the same text also ends the wait.
        Until(() => (line = Lines().LastOrDefault(l => l.Contains(text))) != null, seconds, $"device output \"{text}\"");
        return line!;
    }

    string[] Lines()
    {
        lock (output)
            return output.ToArray();
    }

    /// <summary>
    /// The notifications on show, as the device's console lists them.
    /// </summary>
    public string Notifications()
    {
        // Lines printed before the command are skipped, so an earlier listing is not read again.
        int before = Lines().Length;
        Console("notifications");
        Until(() =>
        {
            // The listing starts at a header line such as "[device] 2 notifications", whose second
            // word is the count.
            var listed = Lines().Skip(before).SkipWhile(l => !(l.StartsWith("[device]") && l.EndsWith(" notifications"))).ToArray();
            // Complete once as many lines starting with # have arrived as the header's count, so a
            // header of 2 needs two such lines.
            return listed.Length > 0 && listed.Count(l => l.StartsWith('#')) == int.Parse(listed[0].Split(' ')[1]);
        }, 10, "the notification list");
        // The short pause lets any lines after the last # line arrive before the text is joined.
        Thread.Sleep(100);
        return string.Join("\n", Lines().Skip(before));
    }

    public void Until(Func<bool> condition, int seconds = 30, string what = "the condition")
    {
        // On timeout the failure message carries the last 20 output lines.
        Wait(condition, seconds, () => $"{what}; the device's last output:\n{string.Join("\n", Lines().TakeLast(20))}");
    }

    public static void Wait(Func<bool> condition, int seconds, string what) => Wait(condition, seconds, () => what);

    static void Wait(Func<bool> condition, int seconds, Func<string> what)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is tried before the deadline is checked, so it runs at least once even
        // with zero seconds.
        while (!Try(condition))
        {
            if (DateTime.UtcNow > end)
                Assert.Fail($"Waited {seconds} s for {what()}.");
            Thread.Sleep(100);
        }
    }

    static bool Try(Func<bool> condition)
    {
        try
        {
            // These two exception kinds count as false and are retried; any other exception fails
            // the test at once.
            return condition();
        }
        catch (WebDriverException)
        {
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    #region The screen
    /// <summary>
    /// Opened on first use and kept until Dispose, so a test that never touches the page starts no
    /// browser.
    /// </summary>
    public ChromeDriver Screen => screen ??= OpenScreen();

    ChromeDriver OpenScreen()
    {
        var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
        // The 420 by 900 window gives a phone-sized page.
        options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run",
            "--disable-background-networking", "--disable-component-update", "--disable-sync", "--window-size=420,900");
        var service = ChromeDriverService.CreateDefaultService("/usr/bin", "chromedriver");
        service.HideCommandPromptWindow = true;
        service.SuppressInitialDiagnosticInformation = true;
        var driver = new ChromeDriver(service, options);
        driver.Navigate().GoToUrl($"http://127.0.0.1:{Port}/");
        // Waits until the app root has a child element, that is, until the page has rendered
        // something.
        Until(() => driver.FindElements(By.CssSelector("#app > *")).Count > 0, 30, "the app's page");
        return driver;
    }

    public IWebElement Find(string css, int index = 0)
    {
        IWebElement? element = null;
        // The index picks among all matches, so the wait lasts until at least index + 1 elements
        // exist.
        Until(() => (element = Screen.FindElements(By.CssSelector(css)).ElementAtOrDefault(index)) != null, 30, css);
        return element!;
    }

    /// <summary>
    /// Counts without waiting, so it returns zero while the page is still loading.
    /// </summary>
    public int Count(string css) => Screen.FindElements(By.CssSelector(css)).Count;

    /// <summary>
    /// The style attribute as the page set it; the pages show and hide their dialogs with it.
    /// </summary>
    public string Style(string css, int index = 0) => Find(css, index).GetDomAttribute("style");

    public string Text(string css = "#app") => Find(css).Text;

    public string[] Texts(string css) => Screen.FindElements(By.CssSelector(css)).Select(e => e.Text).ToArray();

    public void WaitForText(string text, string css = "#app", int seconds = 30)
    {
        Until(() => Text(css).Contains(text), seconds, $"\"{text}\" in {css}");
    }

    public void Click(string css, int index = 0)
    {
        Until(() =>
        {
            // A click that throws, for instance on an element not yet clickable, is retried for up
            // to 30 s.
            Find(css, index).Click();
            return true;
        }, 30, $"a click on {css}");
    }

    /// <summary>
    /// Puts the text in a field at once, as pasting does.
    /// </summary>
    public void Input(string css, string text, string eventName = "input")
    {
        // Sets the value by script and raises a bubbling event so the page's listeners see it;
        // SetClock passes change for its time field.
        Screen.ExecuteScript($"arguments[0].value = arguments[1]; arguments[0].dispatchEvent(new Event('{eventName}', {{ bubbles: true }}));", Find(css), text);
    }

    public void Tap(string css, int index = 0, int milliseconds = 80)
    {
        // Starts from (1, 1), then presses on the element for the given milliseconds: 80 ms for a
        // tap and 1000 ms for LongPress.
        new Actions(Screen).MoveToLocation(1, 1).MoveToElement(Find(css, index)).ClickAndHold().Pause(TimeSpan.FromMilliseconds(milliseconds)).Release().Perform();
        // The fixed sleep gives the page time to act on the press before the next step.
        Thread.Sleep(400);
    }

    public void LongPress(string css, int index = 0) => Tap(css, index, 1000);

    /// <summary>
    /// The first-run tour skipped and storage access allowed: the app on Home.
    /// </summary>
    public Device AtHome()
    {
        // Skips the tour's first view; the footer button then asks for storage access, which the
        // program grants only when 'allow' is typed.
        Click(".div-view1 button");
        Click(".div-footer input[type=button]");
        WaitForOutput("(type 'allow' to allow it)");
        Console("allow");
        Find(".div-home-body");
        // Home showing is not enough: the settings file must also exist within 10 s.
        Until(() => System.IO.File.Exists(AppFile("ApplicationSetting.fentefen")), 10, "the settings file");
        return this;
    }
    #endregion

    public void Dispose()
    {
        // The browser is quit first, then the process tree is killed and awaited.
        screen?.Quit();
        screen = null;
        if (!process.HasExited)
            process.Kill(true);
        process.WaitForExit();
    }
}
