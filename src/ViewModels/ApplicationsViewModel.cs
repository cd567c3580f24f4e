using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SelnoZo.App.Services;
using SelnoZo.Core;
using SelnoZo.Core.Settings;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Le catalogue complet des produits.
/// </summary>
public sealed class ApplicationsViewModel : INavigationAware
{
    public ApplicationsViewModel(
        CatalogViewModel catalog,
        IOptions<HubOptions> options,
        SettingsStore settings,
        ILogger<ApplicationsViewModel> logger)
    {
        Catalog = catalog;
        // Uses its own settings key, so changing the view mode here leaves the library view
        // unchanged; the option provides the initial value.
        View = new ProductViewMode(settings, "ApplicationsListView", options.Value.ApplicationsListView, logger);
    }

    public CatalogViewModel Catalog { get; }

    /// <summary>
    /// La vue Applications, indépendante de celle de la bibliothèque.
    /// </summary>
    public ProductViewMode View { get; }

    /// <summary>
    /// Les produits disponibles du catalogue.
    /// </summary>
    public ObservableCollection<ProductItemViewModel> Products => Catalog.Available;

    /// <summary>
    /// Loading is delayed until the page opens, so nothing is fetched until then.
    /// </summary>
    public Task OnNavigatedToAsync() => Catalog.EnsureLoadedAsync();

    public Task OnNavigatedFromAsync() => Task.CompletedTask;
}
