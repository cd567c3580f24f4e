namespace SelnoZo.App.ViewModels;

/// <summary>
/// A channel choice entry in the settings channel combo box — a
/// translatable label resolved from a key.
/// The <see cref="Value"/> is the persisted channel key.
/// </summary>
public sealed class ChannelOption : SettingOption
{
    public ChannelOption(string key, string? literal, string value)
        : base(key, literal, value) { }

    /// <summary>
    /// Always leaves the literal null; the value is the channel key that gets saved.
    /// </summary>
    public static ChannelOption Translated(string key, string value) =>
        new(key, literal: null, value);
}
