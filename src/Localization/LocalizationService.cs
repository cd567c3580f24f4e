using System.Globalization;
using Microsoft.Extensions.Options;
using SelnoZo.Core;

namespace SelnoZo.App.Localization;

/// <summary>
/// Langue de l'interface : celle du système ou une langue prise en charge, appliquée à chaud.
/// </summary>
public sealed class LocalizationService(IOptions<HubOptions> options)
{
    private static readonly CultureInfo SystemCulture = CultureInfo.CurrentCulture;
    private static readonly CultureInfo SystemUiCulture = CultureInfo.CurrentUICulture;

    /// <summary>Les langues de la table des textes, le français (neutre) en premier.</summary>
    public static IReadOnlyList<string> SupportedCultures { get; } = ["fr", "en"];

    /// <summary>La préférence appliquée : "System" ou une culture.</summary>
    public string Current { get; private set; } = options.Value.Language;

    public event EventHandler? LanguageChanged;

    public void Apply(string language)
    {
        Current = language;
        var chosen = SupportedCultures.FirstOrDefault(c => LanguagePreferences.Matches(language, c));
        var ui = chosen is null ? SystemUiCulture : CultureInfo.GetCultureInfo(chosen);
        var formats = chosen is null ? SystemCulture : ui;
        CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture = ui;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = formats;
        LocalizationSource.Instance.Refresh();
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }
}
