namespace SelnoZo.Core.Models;

/// <summary>Une version publiée d'un produit (ou du Hub dans son flux de mise à jour).</summary>
public sealed record Release(
    string Version,
    bool IsBeta,
    DateTimeOffset Date,
    long Size,
    string Sha256,
    string Url,
    string? Notes,
    InstallInfo? Install);

/// <summary>
/// Où l'installateur inscrit le produit : la clé de désinstallation Windows, l'exécutable relatif
/// au dossier d'installation et les arguments d'une installation silencieuse.
/// </summary>
public sealed record InstallInfo(string RegistryKey, string Executable, string? SilentArguments);

public sealed record Product(string Id, string Name, string? IconUrl);

/// <summary>
/// Les versions d'un produit, et les clés de désinstallation que d'anciens installateurs ont pu
/// laisser sous un autre nom.
/// </summary>
public sealed record ProductManifest(IReadOnlyList<Release> Releases, IReadOnlyList<string>? AdditionalRegistryKeys);
