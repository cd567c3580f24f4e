using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.Core;
using SelnoZo.Core.Settings;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Réglages du lanceur : version installée, chaîne de mise à jour, comportement de la
/// fenêtre… Chaque changement est appliqué tout de suite (thème et langue compris) puis
/// persisté.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    private readonly HubPaths _paths;
    private readonly HubOptions _options;
    private readonly SettingsStore _settings;
    private readonly AppearanceService _theme;
    private readonly LocalizationService _localization;
    private readonly WindowsStartupService _startup;
    private readonly ILogger<SettingsViewModel> _logger;

    // Le chargement initial renseigne les propriétés sans persister le résultat :
    // ce garde-fou est levé à la fin du constructeur.
    private bool _loading = true;

    public SettingsViewModel(
        HubPaths paths,
        IOptions<HubOptions> options,
        SettingsStore settings,
        AppearanceService theme,
        LocalizationService localization,
        WindowsStartupService startup,
        ILogger<SettingsViewModel> logger)
    {
        _startup = startup;
        _paths = paths;
        _options = options.Value;
        _settings = settings;
        _theme = theme;
        _localization = localization;
        _logger = logger;

        // Les options de chaque liste lisent leur libellé dans le catalogue de la langue
        // courante : changer la langue impose de rafraîchir ces libellés.
        Channels =
        [
            ChannelOption.Translated("Settings_Channel_Stable", "stable"),
            ChannelOption.Translated("Settings_Channel_Beta", "beta"),
        ];
        Themes =
        [
            ThemeOption.Translated("Settings_Theme_System", "System"),
            ThemeOption.Translated("Settings_Theme_Light", "Light"),
            ThemeOption.Translated("Settings_Theme_Dark", "Dark"),
        ];
        Languages =
        [
            LanguageOption.Translated("Settings_Language_System", "System"),
            ..LocalizationService.SupportedCultures
                .Select(c => LanguageOption.Verbatim(Capitalize(CultureInfo.GetCultureInfo(c).NativeName), c)),
        ];

        // A missing or unrecognised channel in the options falls back to the first entry,
        // "stable".
        SelectedChannel = Channels.FirstOrDefault(c => string.Equals(c.Value, _options.Channel, StringComparison.OrdinalIgnoreCase)) ?? Channels[0];
        // Themes are matched through ThemePreferences rather than plain string equality; no match
        // selects "System".
        SelectedTheme = Themes.FirstOrDefault(t => ThemePreferences.Matches(theme.Current, t.Value)) ?? Themes[0];
        // No match on the current language selects "System", the first entry.
        SelectedLanguage = Languages.FirstOrDefault(l => LanguagePreferences.Matches(localization.Current, l.Value)) ?? Languages[0];

        MinimizeOnLaunch = _options.MinimizeOnLaunch;
        StartWithWindows = _options.StartWithWindows;
        // Set while _loading is still true, like the other values, so reading these options never
        // writes them back.
        CanStartWithWindows = startup.IsSupported;
        SilentInstall = _options.SilentInstall;
        VerifyDownloads = _options.VerifyDownloads;
        KeepRunningInTray = _options.KeepRunningInTray;
        HubVersion = ReadHubVersion();

        // Un changement de langue impose de relire les libellés et le numéro de version.
        localization.LanguageChanged += (_, _) =>
        {
            // The three lists have different element types, so Cast widens them to SettingOption
            // to refresh every label in one pass.
            foreach (var option in Themes.Cast<SettingOption>().Concat(Languages).Concat(Channels))
            {
                option.RefreshLabel();
            }
            // The version text comes from the string catalogue, so it must be rebuilt in the new
            // language too.
            HubVersion = ReadHubVersion();
        };

        // Cleared only after every property is filled; from here on each change is applied and
        // persisted.
        _loading = false;
    }

    /// <summary>Canaux de publication auxquels souscrire.</summary>
    public IReadOnlyList<ChannelOption> Channels { get; }

    /// <summary>Thèmes proposés (<see cref="ThemePreferences"/>).</summary>
    public IReadOnlyList<ThemeOption> Themes { get; }

    /// <summary>Langues proposées : le suivi du système, puis les langues prises en charge.</summary>
    public IReadOnlyList<LanguageOption> Languages { get; }

    /// <summary>Met en majuscule la première lettre du nom natif d'une langue.</summary>
    private static string Capitalize(string nativeName) =>
        string.IsNullOrEmpty(nativeName) ? nativeName : char.ToUpper(nativeName[0], CultureInfo.InvariantCulture) + nativeName[1..];

    [ObservableProperty] private LanguageOption selectedLanguage;
    [ObservableProperty] private ThemeOption selectedTheme;
    [ObservableProperty] private ChannelOption selectedChannel;
    [ObservableProperty] private bool minimizeOnLaunch;
    [ObservableProperty] private bool startWithWindows;
    [ObservableProperty] private bool canStartWithWindows;
    [ObservableProperty] private bool keepRunningInTray;
    [ObservableProperty] private bool silentInstall;
    [ObservableProperty] private bool verifyDownloads;
    [ObservableProperty] private string hubVersion;

    partial void OnSelectedLanguageChanged(LanguageOption value)
    {
        if (_loading)
        {
            return;
        }

        // Applied before persisting, so the interface switches language at once even if the save
        // fails.
        _localization.Apply(value.Value);
        _options.Language = value.Value;
        _ = PersistAsync("Language", value.Value);
    }

    partial void OnSelectedThemeChanged(ThemeOption value)
    {
        if (_loading)
        {
            return;
        }

        // Applied first so the theme changes on screen regardless of the write's outcome.
        _theme.Apply(value.Value);
        _options.Theme = value.Value;
        _ = PersistAsync("Theme", value.Value);
    }

    partial void OnSelectedChannelChanged(ChannelOption value)
    {
        if (_loading)
        {
            return;
        }

        _options.Channel = value.Value;
        _ = PersistAsync("Channel", value.Value);
    }

    partial void OnMinimizeOnLaunchChanged(bool value)
    {
        if (_loading)
        {
            return;
        }

        _options.MinimizeOnLaunch = value;
        _ = PersistAsync("MinimizeOnLaunch", value);
    }

    partial void OnStartWithWindowsChanged(bool value)
    {
        if (_loading)
        {
            return;
        }

        _options.StartWithWindows = value;
        // The system startup registration changes at once, not at the next launch.
        _startup.Apply(value);
        _ = PersistAsync("StartWithWindows", value);
    }

    partial void OnKeepRunningInTrayChanged(bool value)
    {
        if (_loading)
        {
            return;
        }

        _options.KeepRunningInTray = value;
        _ = PersistAsync("KeepRunningInTray", value);
    }

    partial void OnSilentInstallChanged(bool value)
    {
        if (_loading)
        {
            return;
        }

        _options.SilentInstall = value;
        _ = PersistAsync("SilentInstall", value);
    }

    partial void OnVerifyDownloadsChanged(bool value)
    {
        // Raised before the loading check, so the warning is also correct for the value set during
        // construction.
        OnPropertyChanged(nameof(ShowIntegrityWarning));
        if (_loading)
        {
            return;
        }

        // Un rappel par changement : la désactivation ne doit jamais passer inaperçue
        // dans le journal local, même si l'utilisateur revient ensuite sur sa décision.
        if (value)
        {
            _logger.LogInformation("Vérification d'intégrité des téléchargements réactivée");
        }
        else
        {
            _logger.LogWarning("Vérification d'intégrité des téléchargements désactivée : les installateurs seront exécutés sans contrôle de taille ni d'empreinte SHA-256");
        }

        // Updating the options object here means code that reads it later sees the new choice
        // without waiting for the save.
        _options.VerifyDownloads = value;
        _ = PersistAsync("VerifyDownloads", value);
    }

    /// <summary>Avertissement affiché tant que la vérification d'intégrité est désactivée.</summary>
    public bool ShowIntegrityWarning => !VerifyDownloads;

    /// <summary>Ouvre le dossier des journaux (créé s'il est absent) dans l'explorateur de fichiers.</summary>
    [RelayCommand]
    private void OpenLogsFolder()
    {
        // CreateDirectory does nothing if the folder exists, and it gives the shell a real path to
        // open on a fresh install.
        Directory.CreateDirectory(_paths.Logs);
        // UseShellExecute is needed for the shell to open a folder path in the file explorer
        // rather than run it as a program.
        Process.Start(new ProcessStartInfo(_paths.Logs) { UseShellExecute = true });
    }

    private async Task PersistAsync(string key, System.Text.Json.Nodes.JsonNode value)
    {
        // Un échec d'écriture ne doit pas interrompre l'interface.
        try
        {
            await _settings.SetAsync(key, value);
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Impossible d'enregistrer le réglage {Key}", key);
        }
    }

    private static string ReadHubVersion()
    {
        // La version informationnelle embarque "+<commit>" : on l'affiche sans ce suffixe.
        var version = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // For "1.4.0+abc123" plus is 5 and the text becomes "1.4.0"; a '+' at index 0 is left as
        // it stands.
        var plus = version?.IndexOf('+') ?? -1;
        if (plus > 0)
        {
            version = version!.Substring(0, plus);
        }

        // Without the attribute the catalogue's unknown-version text is shown instead.
        return Strings.Settings_Version(version ?? Strings.Settings_Version_Unknown);
    }
}
