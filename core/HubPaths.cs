namespace SelnoZo.Core;

/// <summary>Emplacements des fichiers du Hub, sous <c>%LocalAppData%\SelnoZo\Hub</c> par défaut.</summary>
public sealed class HubPaths(string root)
{
    public HubPaths()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelnoZo", "Hub"))
    {
    }

    public string Root { get; } = root;
    public string Logs => Path.Combine(Root, "Logs");
    public string SettingsFile => Path.Combine(Root, "settings.json");
    public string Downloads => Path.Combine(Root, "Downloads");
    public string CatalogCache => Path.Combine(Root, "catalog.cache.json");

    /// <summary>Dossier de l'installateur du Hub téléchargé, appliqué à la sortie.</summary>
    public string StagedUpdate => Path.Combine(Root, "Update");
}
