/*
 * Backs the library page. It exposes the catalog's outdated and up-to-date collections, builds a
 * list-view mode from the settings store and the configured option, and asks the catalog to ensure
 * it is loaded each time the page is navigated to.
 */
using System.Collections.ObjectModel;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SelnoZo.App.Localization;
using SelnoZo.Core;
using SelnoZo.Core.Settings;

using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.ViewModels;

public sealed class LibraryViewModel : INavigationAware
{
    public LibraryViewModel(
        CatalogViewModel catalog,
        IOptions<HubOptions> options,
        SettingsStore settings,
        ILogger<LibraryViewModel> logger)
    {
        Catalog = catalog;
        // ProductViewMode receives the settings store, the "LibraryListView" name and the
        // LibraryListView value from HubOptions.
        View = new ProductViewMode(settings, "LibraryListView",
            options.Value.LibraryListView, logger);
    }

    public CatalogViewModel Catalog { get; }
    public ProductViewMode View { get; }

    public ObservableCollection<ProductItemViewModel> OutdatedProducts => Catalog.Outdated;
    public ObservableCollection<ProductItemViewModel> UpToDateProducts => Catalog.UpToDate;

    /// <summary>
    /// Every navigation awaits EnsureLoadedAsync; whether a repeated call reloads is up to
    /// CatalogViewModel.
    /// </summary>
    public Task OnNavigatedToAsync()
    {
        return Catalog.EnsureLoadedAsync();
    }

    public Task OnNavigatedFromAsync()
    {
        // Nothing is released when leaving the page.
        return Task.CompletedTask;
    }
}
