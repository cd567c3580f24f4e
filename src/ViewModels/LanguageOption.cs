namespace SelnoZo.App.ViewModels;

/// <summary>
/// A display-language entry in the settings language combo box. An entry
/// either carries a translatable label key, or a verbatim literal, and a
/// locale code as the persisted <see cref="Value"/>.
/// </summary>
public sealed class LanguageOption : SettingOption
{
    /// <summary>
    /// Unlike the theme and channel entries, the key may be null, which Verbatim uses for a label
    /// shown as given.
    /// </summary>
    public LanguageOption(string? key, string? literal, string value)
        : base(key, literal, value) { }

    /// <summary>A language shown by a translated label.</summary>
    public static LanguageOption Translated(string key, string value) =>
        new(key, literal: null, value);

    /// <summary>A language shown by its label verbatim.</summary>
    public static LanguageOption Verbatim(string label, string value) =>
        new(key: null, label, value);
}
