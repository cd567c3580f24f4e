/*
 * Runs as a hosted background service that asks HubUpdateService for a scheduled update check. It
 * waits a fixed startup delay, checks once, and then checks again on each tick of a timer set to
 * the configured interval until the host stops.
 */
using SelnoZo.Core;
using SelnoZo.Core.Update;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SelnoZo.App.Services;

/// <summary>
/// Periodic silent check for the Hub's own updates (every
/// <see cref="HubOptions.UpdateCheckInterval"/>, first pass
/// <see cref="StartupDelay"/> after launch).
/// </summary>
internal sealed class HubUpdateWatcher(
    HubUpdateService updates,
    IOptions<HubOptions> options,
    ILogger<HubUpdateWatcher> logger) : BackgroundService
{
    private static readonly TimeSpan StartupDelay = TimeSpan.FromSeconds(45);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var interval = options.Value.UpdateCheckInterval;
        // A zero or negative interval turns checking off completely, so the method returns before
        // the startup delay.
        if (interval <= TimeSpan.Zero)
        {
            logger.LogInformation("Vérification automatique des mises à jour du Hub désactivée");
            return;
        }

        try
        {
            await Task.Delay(StartupDelay, stoppingToken).ConfigureAwait(false);
            using var timer = new PeriodicTimer(interval);
            // The do-while loop runs the first check right after the startup delay instead of one
            // interval later.
            do
            {
                await updates.CheckScheduledAsync(stoppingToken).ConfigureAwait(false);
            }
            while (await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false));
        }
        catch (OperationCanceledException)
        {
            // host shutting down
        }
    }
}
