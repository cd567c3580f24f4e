/*
 * Turns a boolean binding into Visible or Collapsed, with Invert swapping the result; converting
 * back is not supported.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelnoZo.App.Converters;

/// <summary>Vrai (ou, avec <see cref="Invert"/>, faux) rend l'élément visible.</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public bool Invert { get; set; }

    /// <summary>
    /// Anything but a boxed true, null included, counts as false, so null shows the element only
    /// when Invert is set.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        (value is true) != Invert ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
