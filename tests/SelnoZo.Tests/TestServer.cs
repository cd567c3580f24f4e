/*
 * Fakes an HTTP source for tests by serving as the handler behind an HttpClient. Each request is
 * looked up by URI path in Files, and its Range start is logged. The body is served from that
 * offset through a stream that pauses before every read. Static helpers build options aimed at the
 * fake host, web-style JSON, a fresh temp root, releases whose size and hash match given bytes,
 * and a polling assertion.
 */
using System.Net;
using System.Security.Cryptography;
using Microsoft.Extensions.Options;
using SelnoZo.Core;
using SelnoZo.Core.Models;

namespace SelnoZo.Tests;

/// <summary>In-test HTTP source: serves bytes by path, honours Range, can go offline or send slowly.</summary>
sealed class TestServer : HttpMessageHandler
{
    public Dictionary<string, byte[]> Files { get; } = [];
    public List<long?> RangeStarts { get; } = [];
    public bool Offline { get; set; }
    public int DelayPerChunk { get; set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (Offline)
            throw new HttpRequestException("offline");
        // Only the first range's From is read, and a missing header gives null, which is logged as
        // is and served from offset 0.
        var from = request.Headers.Range?.Ranges.First().From;
        // Locked because requests may arrive concurrently and List is not safe for parallel Add.
        lock (RangeStarts)
            RangeStarts.Add(from);
        if (!Files.TryGetValue(request.RequestUri!.AbsolutePath, out var data))
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
        // For example, From 100 on a 300-byte file sends 206 with the last 200 bytes, while no
        // range sends 200 with all bytes.
        var start = (int)(from ?? 0);
        var response = new HttpResponseMessage(start > 0 ? HttpStatusCode.PartialContent : HttpStatusCode.OK)
        {
            Content = new StreamContent(new SlowStream(data[start..], DelayPerChunk)),
        };
        return Task.FromResult(response);
    }

    public static IOptions<HubOptions> Options(bool verify = true) => Microsoft.Extensions.Options.Options.Create(new HubOptions
    {
        CatalogUrl = "http://hub.test/catalog.json",
        HubUpdateUrl = "http://hub.test/hub/update.json",
        VerifyDownloads = verify,
    });

    public static byte[] Json(object value) =>
        System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web));

    public static HubPaths NewPaths() => new(Path.Combine(Path.GetTempPath(), "selnozo-tests", Guid.NewGuid().ToString("N")));

    public static Release Release(string version, byte[] data, bool beta = false, string url = "http://hub.test/p.cmd") =>
        new(version, beta, new DateTimeOffset(2026, 5, 1, 0, 0, 0, TimeSpan.Zero), data.Length,
            Convert.ToHexString(SHA256.HashData(data)), url, "notes", new InstallInfo("Key", "game.exe", "/S"));

    public static async Task Until(Func<bool> condition)
    {
        // Polls at most 500 times at 20 ms each, about 10 seconds, then asserts once more so a
        // timeout fails the test.
        for (var i = 0; i < 500 && !condition(); i++)
            await Task.Delay(20);
        Assert.True(condition());
    }

    private sealed class SlowStream(byte[] data, int delay) : MemoryStream(data)
    {
        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            await Task.Delay(delay, cancellationToken);
            // Capping reads at 4096 bytes makes the delay apply per chunk, so a 10,000-byte body
            // needs at least three delayed reads.
            return await base.ReadAsync(buffer[..Math.Min(buffer.Length, 4096)], cancellationToken);
        }
    }
}
