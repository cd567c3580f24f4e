using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.App.ViewModels;
using SelnoZo.App.Views.Pages;
using SelnoZo.Core;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Update;
using Wpf.Ui;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;

namespace SelnoZo.App.Views;

/// <summary>
/// Fenêtre principale : tout vit dans cette fenêtre. La navigation, qui
/// porte les pages de produit, est gérée par Wpf.Ui.
/// </summary>
public partial class MainWindow : FluentWindow, INavigationWindow
{
    /// <summary>
    /// Holds the pending product updates; its Scanned event drives the one-time notification and
    /// its changes redraw the tray icon.
    /// </summary>
    readonly UpdateNotifier _updates;
    readonly HubUpdateService _hubUpdates;
    readonly AppearanceService _theme;
    readonly HubOptions _options;
    readonly IGameLauncher _launcher;
    readonly ILogger<MainWindow> _logger;
    /// <summary>
    /// Set after the first missing scroll viewer is logged, so the warning appears at most once per
    /// window.
    /// </summary>
    bool _scrollWarned;

    // Fermeture réelle plutôt que masquage dans le tiroir ; notification de
    // fin de scan, affichée une seule fois par lancement.
    bool _quitting;
    bool _toastDone;
    UpdateToastWindow? _toast;

    /// <summary>
    /// Durée laissée, au premier scan, à la vérification de mise à jour du
    /// Hub pour que la notification de fin de scan puisse l'annoncer. Passé
    /// ce délai, le scan la montre telle quelle, sans attendre.
    /// </summary>
    static readonly TimeSpan HubNoticeTimeout = TimeSpan.FromSeconds(8);

    public MainWindow(
        MainWindowViewModel viewModel,
        INavigationViewPageProvider pageProvider,
        INavigationService navigationService,
        IContentDialogService dialogService,
        UpdateNotifier updates,
        HubUpdateViewModel hubUpdate,
        HubUpdateService hubUpdates,
        AppearanceService theme,
        IOptions<HubOptions> options,
        IGameLauncher launcher,
        ILogger<MainWindow> logger)
    {
        ViewModel = viewModel;
        HubUpdate = hubUpdate;
        _updates = updates;
        _hubUpdates = hubUpdates;
        _theme = theme;
        _options = options.Value;
        _launcher = launcher;
        _logger = logger;
        DataContext = this;

        // Must run before the lines below, which use RootNavigation and RootContentDialog created
        // by the XAML.
        InitializeComponent();
        _theme.Apply(_theme.Current);
        SetPageService(pageProvider);
        navigationService.SetNavigationControl(RootNavigation);
        dialogService.SetDialogHost(RootContentDialog);

        // The view model only asks for a restart; the window decides whether the update can be
        // applied and then closes.
        hubUpdate.RestartRequested += OnHubUpdateRestartRequested;

        // Le thème s'attache à la fenêtre une fois chargée.
        Loaded += OnLoaded;
    }

    public MainWindowViewModel ViewModel { get; }

    /// <summary>
    /// Démarre le Hub caché dans le tiroir système, pour le lancement au
    /// démarrage de Windows. La fenêtre est tout de même chargée : les pages
    /// ne demandent rien au réseau tant qu'on ne les a pas ouvertes.
    /// </summary>
    public bool StartHidden
    {
        get => _startHidden;
        set
        {
            _startHidden = value;
            if (!value) return;

            // Hide avant que la fenêtre soit montrée n'a pas d'effet : on la
            // minimise hors de la barre des tâches en attendant le Loaded,
            // qui la masque.
            WindowState = WindowState.Minimized;
            // Undone in OnLoaded once the window is hidden, so a later Show brings back a normal
            // taskbar window.
            ShowInTaskbar = false;
        }
    }

    bool _startHidden;

    public HubUpdateViewModel HubUpdate { get; }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
        _theme.Attach(this);

        // Only the install counters redraw the badge; other property changes are ignored.
        ViewModel.PropertyChanged += (_, args) =>
        {
            if (args.PropertyName is nameof(MainWindowViewModel.ActiveInstallCount)
                or nameof(MainWindowViewModel.HasActiveInstalls))
            {
                UpdateDownloadsBadge();
            }
        };
        _updates.PropertyChanged += (_, _) => UpdateTrayIcon();
        // Scanned may be raised off the UI thread, and the notification creates a window, so it is
        // marshalled to the dispatcher.
        _updates.Scanned += (_, _) => Dispatcher.Invoke(ShowUpdateToast);

        RootNavigation.Navigated += OnNavigated;
        _launcher.RunningChanged += OnLauncherRunningChanged;
        SystemEvents.UserPreferenceChanged += OnSystemPreferenceChanged;

        UpdateDownloadsBadge();
        UpdateTrayIcon();

        // Loading the library first means OnNavigated runs once the handler above is attached.
        RootNavigation.Navigate(typeof(LibraryPage));

        // Démarré depuis le tiroir système : la fenêtre reste cachée, et
        // retrouvera son état normal quand on la montrera.
        if (_startHidden)
        {
            // Hide only works now that the window has been shown; the state is restored so that
            // the next Show is not minimized.
            Hide();
            WindowState = WindowState.Normal;
            ShowInTaskbar = true;
        }
    }

    void OnNavigated(NavigationView sender, NavigatedEventArgs args)
    {
        // Les pages sont réutilisées et ne remettent pas leur défilement à
        // zéro. On remonte donc au sommet à chaque changement d'onglet.
        var scroll = FindContentScrollViewer(RootNavigation);
        if (scroll is not null)
        {
            scroll.ScrollToTop();
            return;
        }

        // Sans scroll viewer on ne peut pas remonter le défilement : on le
        // signale, une fois.
        if (!_scrollWarned)
        {
            _scrollWarned = true;
            _logger.LogWarning("Zone de défilement des pages introuvable : le changement d'onglet ne remontera pas en haut de la page");
        }
    }

    /// <summary>
    /// ScrollViewer interne du cadre des pages de la NavigationView.
    /// </summary>
    /// <remarks>
    /// Dépend de la structure interne de la NavigationView de Wpf.Ui : à
    /// revérifier à chaque version de Wpf.Ui.
    /// </remarks>
    static ScrollViewer? FindContentScrollViewer(DependencyObject root)
    {
        var presenter = FindDescendant<NavigationViewContentPresenter>(root);
        // The search is limited to the page presenter, so a ScrollViewer elsewhere in the
        // navigation (for example the menu) is never picked.
        return presenter is null ? null : FindDescendant<ScrollViewer>(presenter);
    }

    /// <summary>
    /// Depth-first search that returns the first match in child order, or null when the subtree has
    /// none.
    /// </summary>
    static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject
    {
        var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            if (child is T match) return match;

            if (FindDescendant<T>(child) is { } found) return found;
        }

        return null;
    }

    /// <summary>
    /// Fait défiler la bibliothèque jusqu'à la section des mises à jour.
    /// </summary>
    void ScrollToUpdateSection()
    {
        // Une fois la page chargée : la section doit d'abord avoir été mise
        // en page, ou BringIntoView n'a rien sous les yeux.
        _ = Dispatcher.InvokeAsync(() => FindDescendant<LibraryPage>(RootNavigation)?.BringUpdateSectionIntoView(),
            System.Windows.Threading.DispatcherPriority.Loaded);
    }

    void UpdateDownloadsBadge()
    {
        // The badge never shows more than two characters: 12 active installs show as "9+", 3 shows
        // as "3".
        DownloadsBadgeText.Text = ViewModel.ActiveInstallCount > 9
            ? "9+"
            : ViewModel.ActiveInstallCount.ToString(CultureInfo.CurrentCulture);
        DownloadsBadge.Visibility = ViewModel.HasActiveInstalls ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Signale, au premier scan, les mises à jour trouvées. Ne le fait qu'une
    /// seule fois par lancement : un scan qui se relance ne redemande rien.
    /// </summary>
    async void ShowUpdateToast()
    {
        if (_toastDone) return;
        // Set before the await, so a second Scanned during the hub check returns here instead of
        // showing a second notification.
        _toastDone = true;

        // La nouvelle version du Hub, s'il y en a une. La vérification en
        // ligne est bornée : passé le délai, ou en cas d'échec, la
        // notification s'affiche telle quelle.
        string? hubVersion = null;
        try
        {
            // Returns null when no newer hub version is known; an exception only skips the hub
            // part of the notification.
            hubVersion = await _hubUpdates.CheckForNoticeAsync(HubNoticeTimeout);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Vérification de la mise à jour du Hub pour la notice impossible");
        }

        // Tout est à jour : pastille seulement, sans notification.
        if (!_updates.HasPending && hubVersion is null)
            return;

        _toast = new UpdateToastWindow(_updates.PendingProducts, hubVersion);
        // Clears the field so that OnClosing does not close a notification that is already gone.
        _toast.Closed += (_, _) => _toast = null;

        // Captured now, so the click acts on what the notification displayed, even if the pending
        // list has changed since.
        var products = _updates.HasPending;
        _toast.OpenRequested += (_, _) =>
        {
            OnTrayOpen(this, new RoutedEventArgs());
            if (products)
            {
                // Il y a des mises à jour : on va sur la bibliothèque et on
                // fait défiler jusqu'à leur zone.
                RootNavigation.Navigate(typeof(LibraryPage));
                ScrollToUpdateSection();
            }
            else
            {
                // Hub seul : sa notice d'information vit dans les paramètres,
                // pas dans la bibliothèque.
                RootNavigation.Navigate(typeof(SettingsPage));
            }
        };
        _toast.Show();
    }

    void UpdateTrayIcon()
    {
        // PendingCount is drawn into the icon, so the icon is rebuilt instead of only changing the
        // tooltip.
        TrayIcon.Icon = TrayIconFactory.Create(_updates.PendingCount);
        TrayIcon.TooltipText = _updates.TooltipText;
    }

    /// <summary>
    /// A system preference change, such as the theme, redraws the icon. The handler is static, so
    /// it is removed in OnClosing.
    /// </summary>
    void OnSystemPreferenceChanged(object sender, UserPreferenceChangedEventArgs e) => UpdateTrayIcon();

    /// <summary>
    /// Quand un jeu est lancé, on minimise la fenêtre pour ne pas gêner le
    /// jeu : on la rend seulement s'il n'en reste plus en cours.
    /// </summary>
    void OnLauncherRunningChanged(object? sender, string productId)
    {
        Dispatcher.Invoke(() =>
        {
            // Running already reflects the change: if the product is in it, it has just started;
            // otherwise it has just stopped.
            if (_launcher.Running.Contains(productId))
            {
                // Option désactivée, ou fenêtre déjà minimisée : rien à
                // minimiser.
                if (!_options.MinimizeOnLaunch || WindowState == WindowState.Minimized)
                    return;

                // On se souvient que ce produit nous a minimisés, pour rouvrir
                // la fenêtre quand plus aucun ne tourne.
                _minimizedFor.Add(productId);
                WindowState = WindowState.Minimized;
                return;
            }

            // The window is only restored for a product that minimized it, and only once no other
            // product it minimized, and no other launched product, is still running.
            if (!_minimizedFor.Remove(productId) || _minimizedFor.Count > 0 || _launcher.Running.Count > 0)
                return;

            // Show is needed too, because the window may have been hidden in the tray since it was
            // minimized.
            Show();
            WindowState = WindowState.Normal;
            Activate();
        });
    }

    /// <summary>
    /// Les produits que le Hub a minimisés à leur lancement et dont il doit
    /// rouvrir la fenêtre quand ils se ferment.
    /// </summary>
    readonly HashSet<string> _minimizedFor = new(StringComparer.OrdinalIgnoreCase);

    void OnTrayOpen(object sender, RoutedEventArgs e)
    {
        Show();
        // A window that is only hidden keeps its maximized or normal state; only a minimized one
        // is restored.
        if (WindowState == WindowState.Minimized)
            WindowState = WindowState.Normal;
        Activate();
    }

    void OnTrayQuit(object sender, RoutedEventArgs e)
    {
        // Without this flag, OnClosing with KeepRunningInTray would hide the window instead of
        // quitting.
        _quitting = true;
        Close();
    }

    /// <summary>
    /// Prépare l'application de la mise à jour du Hub à la sortie, puis
    /// ferme pour de bon.
    /// </summary>
    void OnHubUpdateRestartRequested(object? sender, EventArgs e)
    {
        // When the update cannot be set up for exit, the hub stays open and nothing closes.
        if (!_hubUpdates.TryApplyOnExit())
            return;

        _quitting = true;
        Close();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Closing from the title bar only hides the window; tray Quit and hub restart set
        // _quitting so the close goes through.
        if (!_quitting && _options.KeepRunningInTray)
        {
            // Le Hub continue de tourner en tâche de fond (pour scanner les
            // mises à jour), on masque la fenêtre plutôt que de la fermer.
            e.Cancel = true;
            Hide();
            return;
        }

        // The notification is a separate window, so it is closed here or it would outlive the main
        // window.
        _toast?.Close();
        SystemEvents.UserPreferenceChanged -= OnSystemPreferenceChanged;
        TrayIcon.Dispose();
        base.OnClosing(e);
    }

    public INavigationView GetNavigation() => RootNavigation;

    public bool Navigate(Type pageType) => RootNavigation.Navigate(pageType);

    public void SetPageService(INavigationViewPageProvider navigationViewPageProvider) =>
        RootNavigation.SetPageProviderService(navigationViewPageProvider);

    public void SetServiceProvider(IServiceProvider serviceProvider) =>
        throw new NotSupportedException("Use SetPageService: pages are resolved through the DI container.");

    public void ShowWindow() => Show();

    public void CloseWindow() => Close();
}
