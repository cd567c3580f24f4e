using Microsoft.Win32;
using SelnoZo.Core.Models;
using SelnoZo.Core.Versioning;

namespace SelnoZo.Core.Install;

/// <summary>Ce que le recensement cherche d'un produit du catalogue.</summary>
public sealed record ScannableProduct(
    string Id,
    string LatestVersion,
    InstallInfo? Install,
    IReadOnlyList<string>? AdditionalRegistryKeys,
    IReadOnlyList<Release>? Releases);

/// <summary>Une inscription de désinstallation Windows, côté utilisateur ou machine.</summary>
public sealed record RegistryEntry(bool Machine, string Key)
{
    public override string ToString() => $@"{(Machine ? "HKLM" : "HKCU")}\{InstallerRunner.UninstallRoot}\{Key}";
}

/// <summary>Une autre inscription du même produit, décrite pour qu'on la reconnaisse.</summary>
public sealed record DuplicateInstall(RegistryEntry Entry, string Description);

/// <summary>
/// Un produit installé : sa version, son dossier, son inscription et sa commande de
/// désinstallation ; endommagé quand son exécutable manque.
/// </summary>
public sealed record InstalledState(
    string Version,
    string InstallFolder,
    RegistryEntry Entry,
    string? UninstallCommand,
    string? ExecutablePath,
    bool IsDamaged,
    IReadOnlyList<DuplicateInstall> Duplicates);

/// <summary>
/// Recense les produits installés d'après les inscriptions de désinstallation Windows (HKCU puis
/// HKLM) nommées par leurs versions et leurs clés additionnelles.
/// </summary>
public sealed class InstalledProductScanner
{
    public Task<IReadOnlyDictionary<string, InstalledState>> ScanAsync(IEnumerable<ScannableProduct> products)
    {
        var list = products.ToList();
        return Task.Run<IReadOnlyDictionary<string, InstalledState>>(() =>
        {
            var states = new Dictionary<string, InstalledState>(StringComparer.OrdinalIgnoreCase);
            if (!OperatingSystem.IsWindows())
                return states;

            foreach (var product in list)
            {
                if (Scan(product) is { } state)
                    states[product.Id] = state;
            }

            return states;
        });
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static InstalledState? Scan(ScannableProduct product)
    {
        var keys = (product.Releases ?? []).Select(r => r.Install?.RegistryKey)
            .Append(product.Install?.RegistryKey)
            .Concat(product.AdditionalRegistryKeys ?? [])
            .OfType<string>()
            .Distinct(StringComparer.OrdinalIgnoreCase);

        var found = new List<(RegistryEntry Entry, string Version, string Folder, string? Uninstall)>();
        foreach (var key in keys)
        {
            foreach (var machine in new[] { false, true })
            {
                using var entry = (machine ? Registry.LocalMachine : Registry.CurrentUser)
                    .OpenSubKey($@"{InstallerRunner.UninstallRoot}\{key}");
                if (entry is null)
                    continue;

                found.Add((new RegistryEntry(machine, key),
                    entry.GetValue("DisplayVersion") as string ?? "0",
                    entry.GetValue("InstallLocation") as string ?? "",
                    entry.GetValue("UninstallString") as string));
            }
        }

        if (found.Count == 0)
            return null;

        // The newest entry stands for the product; the others are duplicates.
        found.Sort((a, b) => ProductVersion.Compare(b.Version, a.Version));
        var main = found[0];
        var install = product.Releases?.FirstOrDefault(r => ProductVersion.Compare(r.Version, main.Version) == 0)?.Install
            ?? product.Install;
        var executable = install is null || main.Folder.Length == 0 ? null : Path.Combine(main.Folder, install.Executable);

        return new InstalledState(
            main.Version,
            main.Folder,
            main.Entry,
            main.Uninstall,
            executable,
            executable is null || !File.Exists(executable),
            found.Skip(1).Select(d => new DuplicateInstall(d.Entry,
                $"{ProductVersion.Shorten(d.Version)} — {(d.Folder.Length > 0 ? d.Folder : d.Entry.ToString())}")).ToList());
    }
}
