using CommunityToolkit.Mvvm.ComponentModel;
using SelnoZo.App.Localization;

namespace SelnoZo.App.Services;

/// <summary>
/// Les produits qui ont une mise à jour, d'après le dernier recensement : leur nombre pour
/// l'icône du tiroir système, son info-bulle, et un signal à chaque recensement.
/// </summary>
public sealed class UpdateNotifier : ObservableObject
{
    public UpdateNotifier(LocalizationService localization) =>
        localization.LanguageChanged += (_, _) => OnPropertyChanged(nameof(TooltipText));

    /// <summary>Levé après chaque recensement, mises à jour trouvées ou non.</summary>
    public event EventHandler? Scanned;

    public IReadOnlyList<string> PendingProducts { get; private set; } = [];

    public int PendingCount => PendingProducts.Count;

    public bool HasPending => PendingCount > 0;

    public string TooltipText => HasPending
        ? Strings.Tray_Tooltip_Updates(PendingCount, string.Join(", ", PendingProducts))
        : Strings.Tray_Tooltip;

    public void Update(IEnumerable<string> productNames)
    {
        PendingProducts = productNames.ToList();
        // Every member derives from the list, so all of them are raised at once.
        OnPropertyChanged((string?)null);
        Scanned?.Invoke(this, EventArgs.Empty);
    }
}
