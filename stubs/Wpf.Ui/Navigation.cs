// Stand-in for the WPF-UI 4 package: navigation view, its page provider and the navigation service.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Abstractions.Controls;
using Wpf.Ui.Controls;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml/tray", "Wpf.Ui.Tray.Controls")]

namespace Wpf.Ui.Abstractions
{
    /// <summary>Gives the page instance for a page type.</summary>
    public interface INavigationViewPageProvider
    {
        object? GetPage(Type pageType);
    }

    /// <summary>Resolves pages from the application's service container.</summary>
    public sealed class ServiceProviderPageProvider(IServiceProvider services) : INavigationViewPageProvider
    {
        public object? GetPage(Type pageType) => services.GetService(pageType);
    }
}

namespace Wpf.Ui.Abstractions.Controls
{
    /// <summary>A view model told when its page is shown or left.</summary>
    public interface INavigationAware
    {
        Task OnNavigatedToAsync();
        Task OnNavigatedFromAsync();
    }

    public interface INavigableView<out T>
    {
        T ViewModel { get; }
    }
}

namespace Wpf.Ui.Controls
{
    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);

    public interface INavigationView
    {
        bool Navigate(Type pageType);
    }

    public interface INavigationWindow
    {
        INavigationView GetNavigation();
        bool Navigate(Type pageType);
        void SetPageService(INavigationViewPageProvider navigationViewPageProvider);
        void SetServiceProvider(IServiceProvider serviceProvider);
        void ShowWindow();
        void CloseWindow();
    }

    public sealed class NavigatedEventArgs(object page) : EventArgs
    {
        public object Page { get; } = page;
    }

    /// <summary>A menu entry that navigates to <see cref="TargetPageType"/>.</summary>
    public class NavigationViewItem : System.Windows.Controls.Button
    {
        public Type? TargetPageType { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            if (TargetPageType is not null && (Parent as FrameworkElement)?.Parent is NavigationView view)
                view.Navigate(TargetPageType);
        }
    }

    /// <summary>The frame that shows the current page inside a scroll viewer.</summary>
    public class NavigationViewContentPresenter : Frame
    {
        public NavigationViewContentPresenter()
        {
            NavigationUIVisibility = NavigationUIVisibility.Hidden;
            JournalOwnership = JournalOwnership.OwnsJournal;
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroll.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(Frame)) { VisualTree = scroll };
        }
    }

    /// <summary>A left menu of <see cref="MenuItems"/> beside the page presenter.</summary>
    [ContentProperty(nameof(MenuItems))]
    public class NavigationView : DockPanel, INavigationView
    {
        private readonly StackPanel _menu = new() { Width = 210, Margin = new Thickness(8) };
        private readonly NavigationViewContentPresenter _presenter = new();
        private INavigationViewPageProvider? _pages;
        private object? _current;

        public NavigationView()
        {
            SetDock(_menu, Dock.Left);
            Children.Add(_menu);
            Children.Add(_presenter);
            MenuItems.CollectionChanged += (_, e) =>
            {
                foreach (UIElement item in e.NewItems ?? Array.Empty<UIElement>())
                    _menu.Children.Add(item);
            };
        }

        public ObservableCollection<UIElement> MenuItems { get; } = [];

        public event TypedEventHandler<NavigationView, NavigatedEventArgs>? Navigated;

        public void SetPageProviderService(INavigationViewPageProvider provider) => _pages = provider;

        public bool Navigate(Type pageType)
        {
            if (_pages?.GetPage(pageType) is not { } page)
                return false;

            if (!ReferenceEquals(page, _current))
            {
                _ = Aware(_current)?.OnNavigatedFromAsync();
                _current = page;
                _presenter.Content = page;
            }

            foreach (var item in MenuItems.OfType<NavigationViewItem>())
                item.FontWeight = item.TargetPageType == pageType ? FontWeights.Bold : FontWeights.Normal;

            _ = Aware(page)?.OnNavigatedToAsync();
            Navigated?.Invoke(this, new NavigatedEventArgs(page));
            return true;
        }

        private static INavigationAware? Aware(object? page) =>
            page as INavigationAware ?? (page as INavigableView<object>)?.ViewModel as INavigationAware;
    }
}

namespace Wpf.Ui
{
    public interface INavigationService
    {
        void SetNavigationControl(INavigationView navigation);
        bool Navigate(Type pageType);
    }

    public sealed class NavigationService : INavigationService
    {
        private INavigationView? _navigation;

        public void SetNavigationControl(INavigationView navigation) => _navigation = navigation;

        public bool Navigate(Type pageType) => _navigation?.Navigate(pageType) ?? false;
    }
}
