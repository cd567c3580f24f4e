using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelnoZo.App.Converters;

/// <summary>
/// Adresse de l'icône d'un produit vers son image, gardée en cache le temps d'un chargement du
/// catalogue (<see cref="Clear"/> au rechargement).
/// </summary>
public sealed class IconUrlConverter : IValueConverter
{
    private static readonly Dictionary<string, ImageSource> Cache = [];

    public static void Clear() => Cache.Clear();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string url || !Uri.TryCreate(url, UriKind.Absolute, out var address))
            return null;

        if (!Cache.TryGetValue(url, out var image))
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = address;
            bitmap.DecodePixelWidth = 96;
            bitmap.EndInit();
            Cache[url] = image = bitmap;
        }

        return image;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
