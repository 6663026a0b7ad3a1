/*
 * Runs the Downloader directly against a FileServer, writing to a temp .part path. The helper
 * wires the Downloader's progress, complete and error events into a locked list and two one-shot
 * completion sources, which the tests await with timeouts. The tests cover a stop and resume by
 * byte range, a server that ignores the range, and a 404. Dispose stops the server and deletes the
 * file.
 */
using DrareTia;
using Xunit;

namespace BRAVANIA.Tests;

/// <summary>
/// DrareTia's Downloader against the tests' own server on 127.0.0.1.
/// </summary>
public class DownloaderTests : IDisposable
{
    readonly FileServer server = new();
    readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".part");
    readonly List<(long Downloaded, long Length, int Percent, bool Resumable)> progress = new();
    /// <summary>
    /// TrySetResult keeps only the first result, so a later event cannot fault the source.
    /// </summary>
    TaskCompletionSource<DownloadCompleteValues> completed = new();
    TaskCompletionSource<string> failed = new();

    Downloader Downloader(string url)
    {
        var downloader = new Downloader { Url = url, FilePath = path };
        downloader.OnProgressChange += (o, e) => { lock (progress) progress.Add((e.DownloadedLength, e.FileLength, e.ProgressPercentage, e.Resumable)); };
        downloader.OnComplete += (o, e) => completed.TrySetResult(e);
        downloader.OnError += (o, e) => failed.TrySetResult(e);
        return downloader;
    }

    [Fact]
    public async Task Downloads_with_progress_stops_and_resumes_by_byte_range()
    {
        var downloader = Downloader(server.Url("/movie.mp4", 600000, rate: 150000));
        downloader.DownloadFileAsync();
        // Waits until more than 100000 bytes are in so the stop falls mid-file; at 150000 bytes a
        // second that takes under a second.
        Device.Wait(() => { lock (progress) return progress.Any(p => p.Downloaded > 100000); }, 20, "progress");
        downloader.StopDownloading();
        // Stopping is reported through the error event, which is awaited before the partial size
        // is read.
        await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        long partial = new FileInfo(path).Length;
        Assert.InRange(partial, 100000, 599999);

        downloader.ResumeDownload();
        var complete = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        // Exactly two requests: the first from byte zero and the resume from the partial length,
        // so no byte is fetched twice.
        Assert.Equal(["/movie.mp4 bytes=0-", $"/movie.mp4 bytes={partial}-"], server.Requests);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(path), 600000));
        Assert.Equal(600000, complete.FileLength);
        lock (progress)
            Assert.Contains(progress, p => p.Resumable && p.Length == 600000 && p.Downloaded > partial && p.Percent > 0);
    }

    [Fact]
    public async Task A_server_that_ignores_the_range_sends_the_whole_file_and_its_true_size()
    {
        // An existing 250000-byte file makes ResumeDownload ask for bytes from 250000 onward.
        File.WriteAllBytes(path, new byte[250000]);
        // With norange the server answers 200 with all 400000 bytes, and the content check below
        // shows the file was rewritten, not appended to.
        Downloader(server.Url("/song.mp3", 400000, noRange: true)).ResumeDownload();
        var complete = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(400000, complete.FileLength);
        Assert.True(FileServer.IsContent(File.ReadAllBytes(path), 400000));
        lock (progress)
            Assert.All(progress, p => Assert.True(p.Length == 400000 && !p.Resumable));
    }

    [Fact]
    public async Task A_missing_file_is_reported_as_an_error()
    {
        Downloader(server.Missing("gone.zip")).DownloadFileAsync();
        Assert.Contains("(404) Not Found", await failed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // After the 404, no completion event fires.
        Assert.False(completed.Task.IsCompleted);
        // The downloader no longer holds the file.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
        {
        }
    }

    public void Dispose()
    {
        server.DisposeAsync().AsTask().Wait();
        File.Delete(path);
    }
}
