using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Install;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Models;
using SelnoZo.Core.Versioning;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// La carte d'un produit : son état installé, sa dernière version sur le canal choisi, la tâche
/// d'installation en cours et son action (installer, mettre à jour, réparer ou lancer).
/// </summary>
public sealed partial class ProductItemViewModel : ObservableObject
{
    private readonly InstallManager _installs;
    private readonly IGameLauncher _launcher;
    private readonly IConfirmationService _confirmations;
    private readonly Action<ProductItemViewModel> _showDetails;

    public ProductItemViewModel(
        CatalogEntry entry,
        string channel,
        InstallManager installs,
        IGameLauncher launcher,
        IConfirmationService confirmations,
        Action<ProductItemViewModel> showDetails)
    {
        Entry = entry;
        _installs = installs;
        _launcher = launcher;
        _confirmations = confirmations;
        _showDetails = showDetails;
        // The beta channel sees beta releases too; the stable one only stable releases.
        var beta = string.Equals(channel, "beta", StringComparison.OrdinalIgnoreCase);
        LatestRelease = entry.Manifest?.Releases.Where(r => beta || !r.IsBeta).MaxBy(r => r.Version, ProductVersion.Order);
        UpdateRunning();
    }

    public CatalogEntry Entry { get; }
    public string Id => Entry.Product.Id;
    public string Name => Entry.Product.Name;
    public string? IconUrl => Entry.Product.IconUrl;
    public Release? LatestRelease { get; }

    [ObservableProperty] public partial InstalledState? Installed { get; private set; }
    [ObservableProperty] public partial InstallJob? Job { get; private set; }
    [ObservableProperty] public partial bool IsRunning { get; private set; }
    [ObservableProperty] public partial bool IsUninstalling { get; private set; }

    public bool IsInstalled => Installed is not null;
    public bool IsDamaged => Installed?.IsDamaged == true;
    public bool HasUpdate => Installed is { } state && ProductVersion.IsNewer(LatestRelease?.Version, state.Version);
    public bool IsBusy => Job is { IsFinished: false } || IsUninstalling;

    /// <summary>La version installée (et celle qui la remplacerait), sinon la dernière proposée.</summary>
    public string VersionText => Installed is { } state
        ? HasUpdate
            ? Strings.Item_Version_Update(ProductVersion.Shorten(state.Version), ProductVersion.Shorten(LatestRelease!.Version))
            : Strings.Item_Version(ProductVersion.Shorten(state.Version))
        : LatestRelease is { } latest ? Strings.Item_Version(ProductVersion.Shorten(latest.Version)) : "";

    public string ActionText =>
        IsRunning ? Strings.Item_Action_Running
        : Job is { IsFinished: false } job ? job.StatusText
        : !IsInstalled ? Strings.Item_Action_Install
        : IsDamaged ? Strings.Item_Action_Repair
        : HasUpdate ? Strings.Item_Action_Update
        : Strings.Item_Action_Play;

    /// <summary>Rattache la tâche d'installation du produit, dont la carte suit l'état et l'avancement.</summary>
    public void Attach(InstallJob job)
    {
        if (Job is { } old)
            old.PropertyChanged -= OnJobChanged;
        Job = job;
        job.PropertyChanged += OnJobChanged;
        RefreshState();
    }

    public void ApplyInstalled(InstalledState? state) => Installed = state;

    public void UpdateRunning() => IsRunning = _launcher.Running.Contains(Id, StringComparer.OrdinalIgnoreCase);

    public void RefreshTexts()
    {
        Job?.RefreshTexts();
        OnPropertyChanged(nameof(VersionText));
        OnPropertyChanged(nameof(ActionText));
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private async Task ActAsync()
    {
        if (!IsInstalled)
            await StartAsync(LatestRelease!);
        else if (IsDamaged)
            await RepairAsync();
        else if (HasUpdate)
            await StartAsync(LatestRelease!);
        else
            _launcher.Launch(Id, Installed!.ExecutablePath!);
    }

    private bool CanAct() => !IsBusy && !IsRunning && (IsInstalled || LatestRelease is not null);

    [RelayCommand]
    private void ShowDetails() => _showDetails(this);

    [RelayCommand]
    public async Task UninstallAsync()
    {
        if (Installed is not { } state || IsBusy || !await _confirmations.ConfirmUninstallAsync(Name))
            return;

        IsUninstalling = true;
        try
        {
            await _installs.UninstallAsync(state);
        }
        finally
        {
            IsUninstalling = false;
        }
    }

    /// <summary>Réinstalle la version installée (à défaut la dernière) par-dessus une installation endommagée.</summary>
    [RelayCommand]
    public async Task RepairAsync()
    {
        if (Installed is not { } state || IsBusy)
            return;

        var release = Entry.Manifest?.Releases.FirstOrDefault(r => ProductVersion.Compare(r.Version, state.Version) == 0) ?? LatestRelease;
        if (release is not null && await _confirmations.ConfirmRepairAsync(Name, ProductVersion.Shorten(release.Version)))
            await StartAsync(release);
    }

    /// <summary>Installe une version choisie ; remplacer une autre version installée se confirme.</summary>
    [RelayCommand]
    public async Task InstallReleaseAsync(Release release)
    {
        if (IsBusy)
            return;
        if (Installed is { } state && !await _confirmations.ConfirmVersionChangeAsync(Name, release.Version, state.Version))
            return;
        await StartAsync(release);
    }

    [RelayCommand]
    public async Task RemoveDuplicateAsync(DuplicateInstall duplicate)
    {
        if (await _confirmations.ConfirmDuplicateRemovalAsync(Name, duplicate.Description))
            _installs.RemoveEntry(duplicate.Entry);
    }

    /// <summary>Supprime l'inscription d'une installation endommagée, dont l'exécutable a disparu.</summary>
    [RelayCommand]
    public async Task RemoveRegistryKeyAsync()
    {
        if (Installed is { IsDamaged: true } state && await _confirmations.ConfirmRegistryRemovalAsync(Name, state.Entry.ToString()))
            _installs.RemoveEntry(state.Entry);
    }

    private Task StartAsync(Release release) => _installs.InstallAsync(Id, Name, release);

    private void OnJobChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(InstallJob.State) or nameof(InstallJob.Phase) or nameof(InstallJob.IsFinished))
            RefreshState();
    }

    private void RefreshState()
    {
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(ActionText));
        ActCommand.NotifyCanExecuteChanged();
    }

    partial void OnInstalledChanged(InstalledState? value)
    {
        OnPropertyChanged(nameof(IsInstalled));
        OnPropertyChanged(nameof(IsDamaged));
        OnPropertyChanged(nameof(HasUpdate));
        OnPropertyChanged(nameof(VersionText));
        RefreshState();
    }

    partial void OnIsRunningChanged(bool value) => RefreshState();

    partial void OnIsUninstallingChanged(bool value) => RefreshState();
}
