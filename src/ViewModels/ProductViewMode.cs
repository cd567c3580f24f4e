using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using SelnoZo.Core.Settings;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Aspect de la grille produits propre à une page, persisté individuellement
/// (<c>LibraryListView</c>, <c>ApplicationsListView</c>), de sorte qu'un seul
/// <see cref="CatalogViewModel"/> suffit à toutes les pages, quel que soit l'aspect choisi.
/// </summary>
public sealed partial class ProductViewMode : ObservableObject
{
    private readonly SettingsStore _settings;
    private readonly string _settingKey;
    private readonly ILogger _logger;

    public ProductViewMode(SettingsStore settings, string settingKey, bool listView, ILogger logger)
    {
        _settings = settings;
        _settingKey = settingKey;
        _logger = logger;
        // When listView is true the generated setter runs OnIsListViewChanged, so the starting
        // value is also written back to the store once; false equals the field default and
        // triggers nothing.
        IsListView = listView;
    }

    [ObservableProperty]
    private bool isListView;

    public bool IsGridView => !IsListView;

    [RelayCommand]
    private void ToggleView() => IsListView = !IsListView;

    partial void OnIsListViewChanged(bool value)
    {
        // IsGridView is computed from IsListView, so bindings only refresh it through this
        // explicit notification.
        OnPropertyChanged(nameof(IsGridView));
        // Not awaited so the toggle stays instant; PersistAsync logs a failed write instead of
        // throwing.
        _ = PersistAsync(value);
    }

    private async Task PersistAsync(bool value)
    {
        try
        {
            await _settings.SetAsync(_settingKey, value);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Impossible d'enregistrer le mode d'affichage de {Reglage}", _settingKey);
        }
    }
}
