/*
 * Builds the generic host when the WPF application starts. Its configuration is appsettings.json
 * overlaid by the user's settings file, it writes a file log whose name carries the date, and it
 * registers core services, view models, pages and the main window as singletons. After the host
 * starts, the saved language is applied, and only then is the main window resolved and shown.
 * OnExit stops the host within a fixed bound and disposes it.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.App.ViewModels;
using SelnoZo.App.Views;
using SelnoZo.App.Views.Pages;
using SelnoZo.Core;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Download;
using SelnoZo.Core.Install;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Settings;
using SelnoZo.Core.Update;
using Wpf.Ui;
using Wpf.Ui.Abstractions;

namespace SelnoZo.App;

/// <summary>
/// Démarrage du Hub : l'hôte générique (configuration, journaux, services, vues), la langue
/// enregistrée, puis la fenêtre principale, cachée dans le tiroir avec <c>--minimized</c>.
/// </summary>
public partial class App : Application
{
    private IHost? _host;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var paths = new HubPaths();
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = e.Args,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // The user's saved choices come over appsettings.json.
        builder.Configuration.AddJsonFile(paths.SettingsFile, optional: true, reloadOnChange: false);
        builder.Logging.AddFile(Path.Combine(paths.Logs, "hub-{Date}.log"));

        var services = builder.Services;
        // HubOptions binds the root configuration keys, so a saved key such as Channel overrides
        // the value from appsettings.json.
        services.Configure<HubOptions>(builder.Configuration);
        services.AddSingleton(paths);
        // This one client instance is handed to every registered service that takes an HttpClient.
        services.AddSingleton(new HttpClient { Timeout = TimeSpan.FromSeconds(30) });
        services.AddSingleton<ICatalogService, CatalogService>();
        services.AddSingleton<IGameLauncher, GameLauncher>();
        services.AddSingleton<IConfirmationService, ConfirmationService>();
        services.AddSingleton<IContentDialogService, ContentDialogService>();
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<INavigationViewPageProvider, ServiceProviderPageProvider>();
        var version = typeof(App).Assembly.GetName().Version!.ToString();
        // The factory passes the version string as the extra constructor argument, which the
        // container cannot resolve by itself.
        services.AddSingleton(provider => ActivatorUtilities.CreateInstance<HubUpdateService>(provider, version));
        services.AddHostedService<HubUpdateWatcher>();
        foreach (var type in new[]
        {
            typeof(SettingsStore), typeof(Downloader), typeof(InstallerRunner), typeof(InstalledProductScanner),
            typeof(InstallManager), typeof(AppearanceService), typeof(LocalizationService), typeof(WindowsStartupService),
            typeof(UpdateNotifier), typeof(MainWindowViewModel), typeof(CatalogViewModel), typeof(LibraryViewModel),
            typeof(ApplicationsViewModel), typeof(DownloadsViewModel), typeof(SettingsViewModel), typeof(HubUpdateViewModel),
            typeof(ProductDetailViewModel), typeof(LibraryPage), typeof(ApplicationsPage), typeof(DownloadsPage),
            typeof(SettingsPage), typeof(ProductDetailPage), typeof(MainWindow),
        })
        {
            // Registered by concrete type, so each resolve returns the same instance for the
            // lifetime of the host.
            services.AddSingleton(type);
        }

        _host = builder.Build();
        // Hosted services, including the update watcher, start here, before any window exists.
        await _host.StartAsync();

        var localization = _host.Services.GetRequiredService<LocalizationService>();
        // Runs before the main window is resolved.
        localization.Apply(localization.Current);

        var window = _host.Services.GetRequiredService<MainWindow>();
        // The flag is matched exactly, with case, among the startup arguments.
        window.StartHidden = e.Args.Contains("--minimized");
        MainWindow = window;
        window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Null when startup did not reach Build.
        if (_host is not null)
        {
            // Bounded, so a check still running cannot hold the exit.
            _host.StopAsync(TimeSpan.FromSeconds(5)).GetAwaiter().GetResult();
            _host.Dispose();
        }

        base.OnExit(e);
    }
}
