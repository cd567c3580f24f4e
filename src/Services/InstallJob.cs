/*
 * Holds the observable state of one package download and install so that views can bind to its
 * progress, status texts and command availability. Generated change hooks raise notifications for
 * the computed texts and Can flags whenever a field they read changes. Two cancellation sources
 * separate a permanent stop from a stop of the current attempt. A pause cancels only the attempt
 * and leaves a pending task that WaitForResumeAsync returns until resume completes it, after which
 * BeginAttempt supplies a fresh attempt source. Restart replaces both sources and resets the
 * fields to the queued state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelnoZo.App.Localization;
using SelnoZo.Core.Download;
using SelnoZo.Core.Install;
using SelnoZo.Core.Models;

namespace SelnoZo.App.Services;

/// <summary>A tracked download/install.</summary>
public sealed partial class InstallJob : ObservableObject
{
    public required string ProductId { get; init; }
    public required string ProductName { get; init; }
    public required Release Release { get; init; }
    public required Uri PackageUri { get; init; }

    [ObservableProperty] private JobState _state;
    [ObservableProperty] private DownloadProgress? _download;
    [ObservableProperty] private string? _failureText;
    [ObservableProperty] private double _fraction;
    [ObservableProperty] private bool _isIndeterminate;
    [ObservableProperty] private bool _isFinished;
    [ObservableProperty] private bool _isPaused;
    [ObservableProperty] private bool _hasFailed;

    /// <summary>Phase of the current attempt.</summary>
    [ObservableProperty] private InstallPhase _phase;

    /// <summary>Stop for good.</summary>
    internal CancellationTokenSource Cancellation { get; private set; } = new();

    /// <summary>Stop the current attempt only (pause cancels it; resume restarts).</summary>
    internal CancellationTokenSource Attempt { get; private set; } = new();

    /// <summary>
    /// Stays null until the first pause. A new one replaces it at each pause, and it is never
    /// cleared, so after a resume WaitForResumeAsync returns the already completed task.
    /// </summary>
    private TaskCompletionSource? _resume;

    /// <summary>Whether a request to pause is coherent.</summary>
    public bool CanPause => !IsFinished && !IsPaused && Phase == InstallPhase.Downloading;

    public bool CanResume => !IsFinished && IsPaused;

    public bool CanCancel => !IsFinished && Phase is InstallPhase.Downloading or InstallPhase.Verifying;

    public bool CanRetry => IsFinished && HasFailed;

    /// <summary>Requests a pause by cancelling the current attempt.</summary>
    internal void RequestPause()
    {
        if (!CanPause) return;
        // The task is created before the cancel, so code reacting to the cancellation finds a
        // pending resume. The RunContinuationsAsynchronously option keeps awaiting code from
        // running inline inside RequestResume.
        _resume = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        IsPaused = true;
        // Only Attempt is cancelled; Cancellation stays live so the job can continue after a
        // resume.
        Attempt.Cancel();
    }

    /// <summary>Releases a pause.</summary>
    internal void RequestResume()
    {
        // Does nothing when not paused, and TrySetResult also tolerates a task that is already
        // completed.
        if (!IsPaused) return;
        IsPaused = false;
        _resume?.TrySetResult();
    }

    /// <summary>Waits until the pause is released (no-op if not paused).</summary>
    internal Task WaitForResumeAsync() => _resume?.Task ?? Task.CompletedTask;

    /// <summary>Prepares a fresh per-attempt cancellation (after a pause).</summary>
    internal void BeginAttempt()
    {
        // A cancelled source cannot be reset, so a new one is needed after a pause, and callers
        // must read Attempt again after this call.
        Attempt.Dispose();
        Attempt = new CancellationTokenSource();
    }

    /// <summary>Resets the job so the same package can be downloaded or installed again.</summary>
    internal void Restart()
    {
        // Both sources are recreated because a cancelled source stays cancelled. Phase goes back
        // to Downloading, so CanPause and CanCancel become true again.
        Cancellation.Dispose();
        Cancellation = new CancellationTokenSource();
        BeginAttempt();
        HasFailed = false;
        IsFinished = false;
        IsPaused = false;
        Fraction = 0;
        IsIndeterminate = false;
        Phase = InstallPhase.Downloading;
        Download = null;
        FailureText = null;
        // State is set last, so the StatusText refresh it triggers sees all the other fields
        // already reset.
        State = JobState.Queued;
    }

    /// <summary>
    /// Internal so that code outside the class can re-raise the text notifications even when no
    /// field has changed.
    /// </summary>
    internal void RefreshTexts()
    {
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(DetailText));
    }

    /// <summary>
    /// The Can flags are computed properties with no backing field, so each input change must
    /// announce them by hand.
    /// </summary>
    private void RefreshCommands()
    {
        OnPropertyChanged(nameof(CanPause));
        OnPropertyChanged(nameof(CanResume));
        OnPropertyChanged(nameof(CanCancel));
        OnPropertyChanged(nameof(CanRetry));
    }

    partial void OnStateChanged(JobState value) => RefreshTexts();
    partial void OnDownloadChanged(DownloadProgress? value) => OnPropertyChanged(nameof(DetailText));
    partial void OnFailureTextChanged(string? value) => OnPropertyChanged(nameof(DetailText));
    partial void OnIsFinishedChanged(bool value) => RefreshCommands();
    partial void OnIsPausedChanged(bool value) => RefreshCommands();
    partial void OnHasFailedChanged(bool value) => RefreshCommands();

    /// <summary>
    /// Phase feeds both the command flags and the texts, so a phase change refreshes both.
    /// </summary>
    partial void OnPhaseChanged(InstallPhase value)
    {
        RefreshCommands();
        RefreshTexts();
    }

    /// <summary>
    /// States without their own text, such as Running, fall through to the phase, so a running job
    /// shows its current phase; an unlisted phase shows the queued text.
    /// </summary>
    public string StatusText => State switch
    {
        JobState.Queued => Strings.Job_Queued,
        JobState.Pausing => Strings.Job_Pausing,
        JobState.Paused => Strings.Job_Paused,
        JobState.Cancelling => Strings.Job_Cancelling,
        JobState.Cancelled => Strings.Job_Cancelled,
        JobState.Failed => Strings.Job_Failed,
        JobState.Installed => Strings.Job_Installed,
        _ => Phase switch
        {
            InstallPhase.Downloading => Strings.Job_Phase_Downloading,
            InstallPhase.Verifying => Strings.Job_Phase_Verifying,
            InstallPhase.Installing => Strings.Job_Phase_Installing,
            InstallPhase.Finalizing => Strings.Job_Phase_Finalizing,
            _ => Strings.Job_Queued,
        },
    };

    /// <summary>
    /// For example, a Running job in Downloading with progress shows received bytes, total bytes
    /// and rate (the rate truncated to long) through InstallManager.Size, plus an ETA. Without
    /// progress, or in Verifying or Finalizing, the job shows no detail.
    /// </summary>
    public string? DetailText => State switch
    {
        JobState.Paused => Strings.Job_Paused_Detail,
        JobState.Cancelled => Strings.Job_Cancelled_Detail,
        JobState.Failed => FailureText,
        JobState.Running => Phase switch
        {
            InstallPhase.Downloading when Download is { } d =>
                Strings.Job_Download_Detail(
                    InstallManager.Size(d.BytesReceived),
                    InstallManager.Size(d.TotalBytes),
                    InstallManager.Size((long)d.BytesPerSecond),
                    InstallManager.Eta(d)),
            InstallPhase.Installing => Strings.Job_Installing_Detail,
            _ => null,
        },
        _ => null,
    };
}
