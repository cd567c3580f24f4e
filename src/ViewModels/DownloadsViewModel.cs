/*
 * Presents the install manager's job list to the view and forwards cancel, pause, resume and retry
 * for a bound job. Jobs is the manager's own collection, so removals here change it there. HasJobs
 * follows the collection through its CollectionChanged event, and a language change re-raises the
 * localized texts.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;

namespace SelnoZo.App.ViewModels;

public sealed partial class DownloadsViewModel : ObservableObject
{
    private readonly InstallManager _installs;

    public DownloadsViewModel(InstallManager installs, LocalizationService localization)
    {
        _installs = installs;
        localization.LanguageChanged += (_, _) =>
        {
            // Raised by hand because the message and the jobs' texts are computed getters over
            // Strings, so bindings would otherwise keep the old language's text.
            OnPropertyChanged(nameof(EmptyStateMessage));
            foreach (var job in Jobs)
            {
                job.RefreshTexts();
            }
        };
        Jobs.CollectionChanged += OnJobsChanged;
        // Jobs may already hold entries, so HasJobs is set once here and is then kept current by
        // OnJobsChanged.
        UpdateEmptyState();
    }

    public ObservableCollection<InstallJob> Jobs => _installs.Jobs;

    [ObservableProperty]
    private bool _hasJobs;

    public string EmptyStateMessage => Strings.Downloads_Empty;

    [RelayCommand]
    private void Cancel(InstallJob? job)
    {
        // Finished jobs are skipped, so the manager never receives a cancel after completion.
        if (job is not null && !job.IsFinished)
        {
            _installs.Cancel(job);
        }
    }

    [RelayCommand]
    private void Pause(InstallJob? job)
    {
        if (job is not null)
        {
            _installs.Pause(job);
        }
    }

    [RelayCommand]
    private void Resume(InstallJob? job)
    {
        if (job is not null)
        {
            _installs.Resume(job);
        }
    }

    [RelayCommand]
    private async Task RetryAsync(InstallJob? job)
    {
        if (job is not null)
        {
            await _installs.RetryAsync(job);
        }
    }

    [RelayCommand]
    private void ClearFinished()
    {
        // ToList takes a snapshot first, because removing items while enumerating the live
        // collection would throw.
        foreach (var done in Jobs.Where(j => j.IsFinished).ToList())
        {
            Jobs.Remove(done);
        }
    }

    private void OnJobsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Runs once per removed job during ClearFinished.
        UpdateEmptyState();
    }

    private void UpdateEmptyState()
    {
        HasJobs = Jobs.Count > 0;
    }
}
