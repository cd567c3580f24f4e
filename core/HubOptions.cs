namespace SelnoZo.Core;

/// <summary>
/// Réglages du Hub, lus depuis la configuration (clés racines d'<c>appsettings.json</c> puis du
/// fichier des réglages de l'utilisateur).
/// </summary>
public sealed class HubOptions
{
    /// <summary>"stable" ou "beta".</summary>
    public string Channel { get; set; } = "stable";

    /// <summary>"System" ou une culture prise en charge.</summary>
    public string Language { get; set; } = "System";

    /// <summary>Voir <see cref="ThemePreferences"/>.</summary>
    public string? Theme { get; set; } = "System";

    public bool MinimizeOnLaunch { get; set; }
    public bool StartWithWindows { get; set; }
    public bool KeepRunningInTray { get; set; } = true;
    public bool SilentInstall { get; set; }
    public bool VerifyDownloads { get; set; } = true;
    public bool LibraryListView { get; set; }
    public bool ApplicationsListView { get; set; }

    /// <summary>Intervalle des vérifications silencieuses ; nul ou négatif les désactive.</summary>
    public TimeSpan UpdateCheckInterval { get; set; } = TimeSpan.FromHours(6);

    /// <summary>Adresse du catalogue ; les adresses relatives qu'il contient partent d'elle.</summary>
    public string CatalogUrl { get; set; } = "";

    /// <summary>Adresse du flux de mise à jour du Hub.</summary>
    public string HubUpdateUrl { get; set; } = "";
}
