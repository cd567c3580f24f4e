using System.Windows.Data;
using System.Windows.Markup;

namespace SelnoZo.App.Localization;

/// <summary>
/// <c>{l:Tr Clé}</c> en XAML : une liaison sur <see cref="LocalizationSource"/>, qui suit les
/// changements de langue.
/// </summary>
public sealed class TrExtension(string key) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($"[{key}]") { Source = LocalizationSource.Instance, Mode = BindingMode.OneWay }.ProvideValue(serviceProvider);
}
