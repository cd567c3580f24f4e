/*
 * Reads the Hub's own update feed, downloads and verifies the installer of a newer version into
 * the staged-update folder, and launches it when the Hub exits. A check moves to Checking, then to
 * UpToDate or Downloading, then to Staged. A failure ends in Failed for a manual check, or in the
 * previous state for a scheduled one. Once Staged, the service stays there and later checks return
 * at once. PropertyChanged is raised for State on each transition and for CanRestart when
 * ProductJobsActive changes.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Download;
using SelnoZo.Core.Install;
using SelnoZo.Core.Models;
using SelnoZo.Core.Versioning;

namespace SelnoZo.Core.Update;

public enum HubUpdateState { UpToDate, Checking, Downloading, Staged, Failed }

/// <summary>
/// Mise à jour du Hub lui-même : lit le flux, télécharge et vérifie l'installateur d'une version
/// plus récente, puis le garde prêt pour l'appliquer à la sortie.
/// </summary>
public sealed class HubUpdateService(
    HttpClient http,
    Downloader downloader,
    IOptions<HubOptions> options,
    HubPaths paths,
    string currentVersion,
    ILogger<HubUpdateService> logger) : INotifyPropertyChanged
{
    /// <summary>
    /// Full path of the verified installer, set just before the state becomes Staged.
    /// </summary>
    private string? _stagedInstaller;
    private bool _productJobsActive;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Starts as UpToDate, the first enum value, before any check has run.
    /// </summary>
    public HubUpdateState State { get; private set; }

    /// <summary>La version plus récente trouvée, ou null.</summary>
    public string? AvailableVersion { get; private set; }

    /// <summary>Une version est prête et aucune installation de produit n'est en cours.</summary>
    public bool CanRestart => State == HubUpdateState.Staged && !_productJobsActive;

    /// <summary>Tenu à jour par l'application : des installations de produits sont en cours.</summary>
    public bool ProductJobsActive
    {
        get => _productJobsActive;
        set
        {
            // Notifies only on a real change.
            if (_productJobsActive == value)
                return;
            _productJobsActive = value;
            Raise(nameof(CanRestart));
        }
    }

    /// <summary>Vérification demandée : un échec s'affiche.</summary>
    public Task CheckNowAsync(CancellationToken cancellationToken = default) => CheckAsync(manual: true, cancellationToken);

    /// <summary>Vérification périodique : un échec est seulement journalisé.</summary>
    public Task CheckScheduledAsync(CancellationToken cancellationToken = default) => CheckAsync(manual: false, cancellationToken);

    /// <summary>La version plus récente annoncée par le flux, ou null ; bornée par <paramref name="timeout"/>.</summary>
    public async Task<string?> CheckForNoticeAsync(TimeSpan timeout)
    {
        // Once staged, answers from memory without reading the feed again.
        if (State == HubUpdateState.Staged)
            return AvailableVersion;

        // The read is cancelled after the timeout; that cancellation and any feed failure reach
        // the caller, since nothing here catches them.
        using var limit = new CancellationTokenSource(timeout);
        var release = await ReadFeedAsync(limit.Token).ConfigureAwait(false);
        return ProductVersion.IsNewer(release.Version, currentVersion) ? release.Version : null;
    }

    /// <summary>Lance l'installateur prêt ; vrai quand il a démarré et que le Hub peut se fermer.</summary>
    public bool TryApplyOnExit()
    {
        if (!CanRestart || _stagedInstaller is null)
            return false;

        try
        {
            // The handle is released at once; the installer process runs on after the Hub closes.
            Process.Start(new ProcessStartInfo(_stagedInstaller) { UseShellExecute = true })?.Dispose();
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Impossible de lancer l'installateur du Hub {Installateur}", _stagedInstaller);
            return false;
        }
    }

    private async Task CheckAsync(bool manual, CancellationToken cancellationToken)
    {
        // A check in flight or a staged update ends the call, so a second request made meanwhile
        // does not download again.
        if (State is HubUpdateState.Checking or HubUpdateState.Downloading or HubUpdateState.Staged)
            return;

        // Restored on caller cancellation and after a failed scheduled check.
        var previous = State;
        SetState(HubUpdateState.Checking);
        try
        {
            var release = await ReadFeedAsync(cancellationToken).ConfigureAwait(false);
            if (!ProductVersion.IsNewer(release.Version, currentVersion))
            {
                SetState(HubUpdateState.UpToDate);
                return;
            }

            AvailableVersion = release.Version;
            SetState(HubUpdateState.Downloading);
            var address = new Uri(release.Url);
            // The file name is the last segment of the resolved address, so .../hub/Setup.exe
            // becomes StagedUpdate\Setup.exe; a partial file already there is resumed by the
            // downloader.
            var file = Path.Combine(paths.StagedUpdate, Path.GetFileName(address.LocalPath));
            await downloader.DownloadAsync(address, file, null, cancellationToken).ConfigureAwait(false);
            // A mismatch deletes the file, so the next check downloads from scratch instead of
            // resuming a bad file.
            if (!await IntegrityCheck.VerifyAsync(file, release.Size, release.Sha256, cancellationToken).ConfigureAwait(false))
            {
                File.Delete(file);
                throw new InvalidDataException($"Installateur du Hub {release.Version} corrompu");
            }

            _stagedInstaller = file;
            SetState(HubUpdateState.Staged);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            SetState(previous);
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Vérification de la mise à jour du Hub impossible");
            SetState(manual ? HubUpdateState.Failed : previous);
        }
    }

    private async Task<Release> ReadFeedAsync(CancellationToken cancellationToken)
    {
        var address = new Uri(options.Value.HubUpdateUrl);
        // The feed is a single Release in the catalog's web JSON shape; a relative Url is resolved
        // against the feed address, so a feed at .../hub/feed.json with Url setup.exe gives
        // .../hub/setup.exe.
        var release = await http.GetFromJsonAsync<Release>(address, CatalogService.Json, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidDataException("Flux de mise à jour vide");
        return release with { Url = CatalogService.Resolve(address, release.Url) };
    }

    private void SetState(HubUpdateState state)
    {
        State = state;
        Raise(nameof(State));
    }

    private void Raise(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}
