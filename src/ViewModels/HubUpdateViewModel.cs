/*
 * Turns the state of HubUpdateService into banner and status properties for the UI. Whenever the
 * service or the display language changes, it re-raises change notifications for every property.
 * The restart command only raises RestartRequested, and dismissing hides the banner only for the
 * version that is currently available.
 */
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.Core.Update;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Exposes Hub self-update state to the UI: an "update ready, restart" banner plus
/// manual check / restart / dismiss commands.
/// </summary>
public sealed partial class HubUpdateViewModel : ObservableObject
{
    private readonly HubUpdateService _updates;
    /// <summary>
    /// Holds the version the user dismissed. The banner stays hidden while the available version
    /// equals it, so a newer staged version shows the banner again.
    /// </summary>
    private string? _dismissedVersion;

    public HubUpdateViewModel(HubUpdateService updates, LocalizationService localization)
    {
        _updates = updates;
        updates.PropertyChanged += (_, _) => Refresh();
        localization.LanguageChanged += (_, _) => Refresh();
    }

    /// <summary>Raised when the user agrees to restart into the new Hub version.</summary>
    public event EventHandler? RestartRequested;

    /// <summary>
    /// For example, after dismissing staged version 2.1 this is false, but once 2.2 is staged the
    /// ordinal comparison differs and the banner returns.
    /// </summary>
    public bool IsReady => IsStaged && !string.Equals(_updates.AvailableVersion, _dismissedVersion, StringComparison.Ordinal);
    public bool IsStaged => _updates.State == HubUpdateState.Staged;
    public bool CanRestart => _updates.CanRestart;

    /// <summary>
    /// A staged update reads as available only when the service allows a restart; otherwise it
    /// reports that installing is busy, and any other state falls to up-to-date.
    /// </summary>
    public string StatusText => _updates.State switch
    {
        HubUpdateState.Checking => Strings.HubUpdate_Checking,
        HubUpdateState.Downloading => Strings.HubUpdate_Downloading,
        HubUpdateState.Failed => Strings.HubUpdate_Failed,
        HubUpdateState.Staged => _updates.CanRestart
            ? Strings.HubUpdate_Available(_updates.AvailableVersion)
            : Strings.HubUpdate_BusyInstalling,
        _ => Strings.HubUpdate_UpToDate,
    };

    public bool IsChecking => _updates.State is HubUpdateState.Checking or HubUpdateState.Downloading;

    [RelayCommand]
    private async Task CheckAsync()
    {
        await _updates.CheckNowAsync();
    }

    [RelayCommand]
    private void Restart()
    {
        RestartRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Dismiss()
    {
        _dismissedVersion = _updates.AvailableVersion;
        Refresh();
    }

    /// <summary>
    /// Marshals property-change notifications onto the UI thread.
    /// </summary>
    private void Refresh()
    {
        // With no running Application there is no dispatcher, so no notification is raised. A null
        // property name tells bindings that every property changed, and Invoke blocks until the UI
        // thread handles it.
        var dispatcher = Application.Current?.Dispatcher;
        dispatcher?.Invoke(() => OnPropertyChanged((string?)null));
    }
}
