/*
 * Holds the main window's title and install counters, counting install jobs that are not yet
 * finished. It follows the InstallManager's job collection, attaching a handler to each job as it
 * is added and detaching it as it is removed, so the counts track both collection changes and jobs
 * becoming finished.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using SelnoZo.App.Services;

namespace SelnoZo.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    [ObservableProperty]
    public partial string WindowTitle { get; set; } = "SelnoZo";

    [ObservableProperty]
    public partial int ActiveInstallCount { get; set; }

    [ObservableProperty]
    public partial bool HasActiveInstalls { get; set; }

    [ObservableProperty]
    public partial int PendingUpdateCount { get; set; }

    private readonly InstallManager _installs;

    public MainWindowViewModel(InstallManager installs)
    {
        _installs = installs;

        _installs.Jobs.CollectionChanged += OnJobsChanged;
        // CollectionChanged reports only later additions, so jobs already present are hooked here.
        foreach (var job in _installs.Jobs)
        {
            job.PropertyChanged += OnJobChanged;
        }

        UpdateActiveCount();
    }

    private void OnJobsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // OldItems or NewItems can be null, so an empty sequence is used instead.
        foreach (var job in e.OldItems?.OfType<InstallJob>() ?? [])
        {
            job.PropertyChanged -= OnJobChanged;
        }

        foreach (var job in e.NewItems?.OfType<InstallJob>() ?? [])
        {
            job.PropertyChanged += OnJobChanged;
        }

        UpdateActiveCount();
    }

    private void OnJobChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsFinished changes affect the count; other job property changes are ignored.
        if (e.PropertyName == nameof(InstallJob.IsFinished))
        {
            UpdateActiveCount();
        }
    }

    private void UpdateActiveCount()
    {
        // For example, three jobs with one finished give a count of 2 and set HasActiveInstalls to
        // true.
        ActiveInstallCount = _installs.Jobs.Count(j => !j.IsFinished);
        HasActiveInstalls = ActiveInstallCount > 0;
    }
}
