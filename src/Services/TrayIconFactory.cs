using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelnoZo.App.Services;

/// <summary>Dessine l'icône du tiroir système, avec le nombre de mises à jour en attente.</summary>
public static class TrayIconFactory
{
    private const int Size = 32;

    public static ImageSource Create(int count)
    {
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            // Blue with the Hub's initial when nothing waits; red with the count (at most "9+") otherwise.
            var background = count > 0 ? Color.FromRgb(0xC4, 0x2B, 0x1C) : Color.FromRgb(0x00, 0x5F, 0xB8);
            context.DrawEllipse(new SolidColorBrush(background), null, new Point(Size / 2.0, Size / 2.0), Size / 2.0, Size / 2.0);
            var label = count switch
            {
                0 => "S",
                > 9 => "9+",
                _ => count.ToString(CultureInfo.CurrentCulture),
            };
            var text = new FormattedText(label, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), label.Length > 1 ? 16 : 20, Brushes.White, 1.0);
            context.DrawText(text, new Point((Size - text.Width) / 2, (Size - text.Height) / 2));
        }

        var bitmap = new RenderTargetBitmap(Size, Size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }
}
