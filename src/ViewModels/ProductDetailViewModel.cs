using System.ComponentModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.Core;
using SelnoZo.Core.Versioning;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// La page d'un produit : ses actions (désinstaller, réparer, retirer une inscription) et
/// l'historique de ses versions, chacune installable.
/// </summary>
public sealed partial class ProductDetailViewModel : ObservableObject
{
    private readonly HubPaths _paths;

    public ProductDetailViewModel(HubPaths paths, LocalizationService localization)
    {
        _paths = paths;
        // Dates, sizes and labels of the rows are written in the current language.
        localization.LanguageChanged += (_, _) => Rebuild();
    }

    [ObservableProperty] public partial ProductItemViewModel? Product { get; private set; }
    [ObservableProperty] public partial IReadOnlyList<ReleaseHistoryItem> History { get; private set; } = [];

    public void Load(ProductItemViewModel product)
    {
        if (Product is not null)
            Product.PropertyChanged -= OnProductChanged;
        Product = product;
        product.PropertyChanged += OnProductChanged;
        Rebuild();
    }

    [RelayCommand]
    private async Task InstallVersionAsync(ReleaseHistoryItem? item)
    {
        if (item is null || Product is null)
            return;

        // The installed row's only action is a repair; every other row installs its release.
        if (item.IsInstalled)
            await Product.RepairAsync();
        else
            await Product.InstallReleaseAsync(item.Release);
    }

    private void OnProductChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ProductItemViewModel.Installed) or nameof(ProductItemViewModel.IsBusy))
            Rebuild();
    }

    private void Rebuild()
    {
        if (Product is not { } product)
            return;

        var installed = product.Installed;
        var free = FreeSpace();
        History = (product.Entry.Manifest?.Releases ?? [])
            .OrderByDescending(r => r.Version, ProductVersion.Order)
            .Select(r =>
            {
                var isInstalled = installed is not null && ProductVersion.Compare(r.Version, installed.Version) == 0;
                var damaged = isInstalled && installed!.IsDamaged;
                var enoughSpace = free is not { } space || space >= r.Size;
                return new ReleaseHistoryItem(
                    r.Version,
                    ProductVersion.Shorten(r.Version),
                    r.Date.ToString("d", CultureInfo.CurrentCulture),
                    InstallManager.Size(r.Size),
                    r,
                    isInstalled,
                    CanInstall: !product.IsBusy && (isInstalled ? damaged : enoughSpace),
                    enoughSpace,
                    damaged,
                    r == product.LatestRelease,
                    r.IsBeta,
                    r.Notes ?? "");
            })
            .ToList();
    }

    /// <summary>L'espace libre du disque des téléchargements, ou null s'il ne se lit pas.</summary>
    private long? FreeSpace()
    {
        try
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_paths.Downloads))!).AvailableFreeSpace;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
