namespace SelnoZo.App.ViewModels;

/// <summary>
/// A theme choice entry in a theming settings combo box — a
/// translatable label resolved from a key.
/// The <see cref="Value"/> is the persisted theme key.
/// </summary>
public sealed class ThemeOption : SettingOption
{
    public ThemeOption(string key, string? literal, string value)
        : base(key, literal, value) { }

    /// <summary>
    /// Always leaves the literal null; the value is the theme key that is saved.
    /// </summary>
    public static ThemeOption Translated(string key, string value) =>
        new(key, literal: null, value);
}
