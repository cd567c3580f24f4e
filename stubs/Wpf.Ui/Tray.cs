// Stand-in for the WPF-UI 4 tray package: a notification area icon shown by WinForms' NotifyIcon.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Wpf.Ui.Tray.Controls
{
    /// <summary>Placed in the window's XAML (collapsed); its icon lives in the notification area.</summary>
    public class NotifyIcon : FrameworkElement, IDisposable
    {
        private readonly System.Windows.Forms.NotifyIcon _icon = new();
        private ImageSource? _source;

        public NotifyIcon()
        {
            Visibility = Visibility.Collapsed;
            _icon.MouseClick += (_, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                    LeftClick?.Invoke(this, new RoutedEventArgs());
                else if (Menu is { } menu)
                    menu.IsOpen = true;
            };
        }

        public event RoutedEventHandler? LeftClick;

        public ContextMenu? Menu { get; set; }

        public string TooltipText
        {
            get => _icon.Text;
            // The notification area keeps at most 127 characters.
            set => _icon.Text = value.Length > 127 ? value[..127] : value;
        }

        public ImageSource? Icon
        {
            get => _source;
            set
            {
                _source = value;
                _icon.Icon = value is BitmapSource bitmap ? ToIcon(bitmap) : null;
                _icon.Visible = _icon.Icon is not null;
            }
        }

        public void Dispose()
        {
            _icon.Visible = false;
            _icon.Dispose();
        }

        private static System.Drawing.Icon ToIcon(BitmapSource bitmap)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            using var image = new System.Drawing.Bitmap(stream);
            return System.Drawing.Icon.FromHandle(image.GetHicon());
        }
    }
}
