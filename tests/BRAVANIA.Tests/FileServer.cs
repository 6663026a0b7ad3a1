/*
 * Hosts a slim ASP.NET Core app on a system-chosen loopback port and answers every request with
 * Serve. Url and Missing build links on the bound address, and Serve reads the size, rate and
 * norange back from the query or takes a 404 from the path. Content gives the byte at each file
 * position, and IsContent checks a downloaded file against it. Requests is a concurrent queue
 * because Serve runs on server threads while the tests read it.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace BRAVANIA.Tests;

/// <summary>
/// The tests' file server on 127.0.0.1. A path answers size known bytes (Content), slowed to rate
/// bytes a second when given; it honours a Range header unless norange is set. Paths under /404
/// answer 404. Every request is recorded with its Range header.
/// </summary>
public sealed class FileServer : IAsyncDisposable
{
    readonly WebApplication app;
    public ConcurrentQueue<string> Requests { get; } = new();

    public FileServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the system choose; app.Urls holds the bound address once the app has
        // started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        app = builder.Build();
        app.Run(Serve);
        // Started synchronously so Url works as soon as the constructor returns.
        app.StartAsync().GetAwaiter().GetResult();
    }

    public string Url(string path, long size, int rate = 0, bool noRange = false)
    {
        // For example, Url("/a.bin", 1000, rate: 500) gives the bound address followed by
        // /a.bin?size=1000&rate=500.
        return $"{app.Urls.First()}{path}?size={size}" + (rate > 0 ? $"&rate={rate}" : "") + (noRange ? "&norange=1" : "");
    }

    public string Missing(string name) => $"{app.Urls.First()}/404/{name}";

    /// <summary>
    /// The byte depends only on its position, so any range can be checked on its own; position 40
    /// gives 280 % 251 = 29.
    /// </summary>
    public static byte Content(long position) => (byte)(position * 7 % 251);

    public static bool IsContent(byte[] data, long size)
    {
        // The && means a wrong length fails before any byte is compared.
        return data.Length == size && data.Select((b, i) => b == Content(i)).All(x => x);
    }

    async Task Serve(HttpContext context)
    {
        var request = context.Request;
        // Each entry is the path, a space and the raw Range value, such as "/movie.mp4 bytes=0-";
        // with no Range header the value is empty.
        Requests.Enqueue($"{request.Path} {request.Headers.Range}");
        if (request.Path.StartsWithSegments("/404"))
        {
            context.Response.StatusCode = 404;
            return;
        }
        long size = long.Parse(request.Query["size"]!);
        int rate = request.Query.ContainsKey("rate") ? int.Parse(request.Query["rate"]!) : 0;
        long start = 0;
        // Only the first range's start is used; a start at or past the size gets a 200 answer with
        // the whole file.
        if (!request.Query.ContainsKey("norange") && RangeHeaderValue.TryParse(request.Headers.Range.ToString(), out var range)
            && range.Ranges.First().From is long from && from < size)
        {
            start = from;
            context.Response.StatusCode = 206;
            context.Response.Headers.ContentRange = $"bytes {start}-{size - 1}/{size}";
        }
        // A range start of 100 on a 1000-byte file gives a length of 900 and a Content-Range of
        // bytes 100-999/1000.
        context.Response.ContentLength = size - start;
        var buffer = new byte[4096];
        try
        {
            for (long position = start; position < size; position += buffer.Length)
            {
                int count = (int)Math.Min(buffer.Length, size - position);
                for (int i = 0; i < count; i++)
                    buffer[i] = Content(position + i);
                await context.Response.Body.WriteAsync(buffer.AsMemory(0, count), context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
                if (rate > 0)
                    await Task.Delay(count * 1000 / rate, context.RequestAborted);
            }
        }
        catch (OperationCanceledException)
        {
            // The client stopped the transfer.
        }
    }

    public async ValueTask DisposeAsync()
    {
        await app.DisposeAsync();
    }
}
