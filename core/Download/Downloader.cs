using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;

namespace SelnoZo.Core.Download;

/// <summary>Avancement d'un téléchargement ; <see cref="TotalBytes"/> vaut 0 quand il est inconnu.</summary>
public sealed record DownloadProgress(long BytesReceived, long TotalBytes, double BytesPerSecond);

/// <summary>
/// Télécharge un fichier ; un fichier partiel laissé par une pause ou une coupure est repris là où
/// il s'est arrêté par une requête Range.
/// </summary>
public sealed class Downloader(HttpClient http)
{
    private static readonly TimeSpan ReportInterval = TimeSpan.FromMilliseconds(250);

    public async Task DownloadAsync(Uri address, string path, IProgress<DownloadProgress>? progress, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        var existing = File.Exists(path) ? new FileInfo(path).Length : 0;

        using var request = new HttpRequestMessage(HttpMethod.Get, address);
        if (existing > 0)
            request.Headers.Range = new RangeHeaderValue(existing, null);

        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
        {
            // The partial file already holds every byte.
            progress?.Report(new DownloadProgress(existing, existing, 0));
            return;
        }

        response.EnsureSuccessStatusCode();
        // A server that ignores the Range header sends the whole file again.
        var resumed = response.StatusCode == HttpStatusCode.PartialContent;
        var received = resumed ? existing : 0;
        var total = response.Content.Headers.ContentLength is { } length ? received + length : 0;

        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        await using var target = new FileStream(path, resumed ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);

        var clock = Stopwatch.StartNew();
        var start = received;
        var lastReport = TimeSpan.Zero;
        var buffer = new byte[81920];
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken).ConfigureAwait(false)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
            received += read;
            if (clock.Elapsed - lastReport >= ReportInterval)
            {
                lastReport = clock.Elapsed;
                progress?.Report(new DownloadProgress(received, total, Speed(received - start, clock.Elapsed)));
            }
        }

        progress?.Report(new DownloadProgress(received, Math.Max(total, received), Speed(received - start, clock.Elapsed)));
    }

    private static double Speed(long bytes, TimeSpan elapsed) =>
        elapsed.TotalSeconds > 0 ? bytes / elapsed.TotalSeconds : 0;
}
