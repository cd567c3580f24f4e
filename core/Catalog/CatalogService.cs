using System.Text.Json;
using Microsoft.Extensions.Options;
using SelnoZo.Core.Models;

namespace SelnoZo.Core.Catalog;

public interface ICatalogService
{
    Task<CatalogSnapshot> GetCatalogAsync(CancellationToken cancellationToken = default);
}

/// <summary>Un produit du catalogue, avec ses versions quand il en a.</summary>
public sealed record CatalogEntry(Product Product, ProductManifest? Manifest);

/// <summary>Le catalogue lu ; <see cref="IsStale"/> quand il vient du cache faute de serveur.</summary>
public sealed record CatalogSnapshot(IReadOnlyList<CatalogEntry> Entries, bool IsStale = false);

/// <summary>
/// Lit le catalogue en ligne et en garde la dernière copie valide pour le mode hors ligne.
/// </summary>
public sealed class CatalogService(HttpClient http, IOptions<HubOptions> options, HubPaths paths) : ICatalogService
{
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<CatalogSnapshot> GetCatalogAsync(CancellationToken cancellationToken = default)
    {
        var address = new Uri(options.Value.CatalogUrl);
        string text;
        try
        {
            text = await http.GetStringAsync(address, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException
            && !cancellationToken.IsCancellationRequested && File.Exists(paths.CatalogCache))
        {
            // Unreachable server: the last good copy is served, marked as stale.
            text = await File.ReadAllTextAsync(paths.CatalogCache, cancellationToken).ConfigureAwait(false);
            return Parse(text, address) with { IsStale = true };
        }

        // Parsed before caching, so an unreadable answer never replaces a good copy.
        var snapshot = Parse(text, address);
        Directory.CreateDirectory(paths.Root);
        await File.WriteAllTextAsync(paths.CatalogCache, text, cancellationToken).ConfigureAwait(false);
        return snapshot;
    }

    private static CatalogSnapshot Parse(string text, Uri address)
    {
        var snapshot = JsonSerializer.Deserialize<CatalogSnapshot>(text, Json)
            ?? throw new JsonException("Catalogue vide");
        return snapshot with
        {
            Entries = snapshot.Entries.Select(e => new CatalogEntry(
                e.Product with { IconUrl = e.Product.IconUrl is { } icon ? Resolve(address, icon) : null },
                e.Manifest is null ? null : e.Manifest with
                {
                    Releases = e.Manifest.Releases.Select(r => r with { Url = Resolve(address, r.Url) }).ToList(),
                })).ToList(),
        };
    }

    internal static string Resolve(Uri address, string url) => new Uri(address, url).AbsoluteUri;
}
