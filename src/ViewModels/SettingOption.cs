using CommunityToolkit.Mvvm.ComponentModel;
using SelnoZo.App.Localization;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Option d'une liste des réglages : une valeur (toujours en clé invariante, en anglais)
/// associée à un libellé affiché qui, lui, suit la culture choisie. Les trois réglages
/// concernés sont choisis parmi quelques valeurs fixes, d'où trois sous-types portant
/// chacun le mécanisme de libellé propre à son origine.
/// </summary>
public abstract class SettingOption : ObservableObject
{
    /// <summary>
    /// When set, the key takes precedence over the literal, and the label is looked up anew on
    /// every read.
    /// </summary>
    private readonly string? _key;

    private string? _literal;

    protected SettingOption(string? key, string? literal, string value)
    {
        _literal = literal;
        _key = key;
        Value = value;
    }

    /// <summary>Valeur invariante persistée pour ce réglage.</summary>
    public string Value { get; }

    /// <summary>
    /// Libellé affiché : le catalogue de la langue courante pour les options traduites,
    /// sinon un texte déjà formaté (<see cref="LanguageOption.Verbatim"/>) ou, à défaut,
    /// la valeur invariante.
    /// </summary>
    public string Label => _key is not null ? LocalizationSource.Instance[_key] : _literal ?? Value;

    /// <summary>
    /// Label is recomputed from the catalogue on each read, so raising this is all a language
    /// change needs to update bound lists.
    /// </summary>
    internal void RefreshLabel() => OnPropertyChanged(nameof(Label));
}
