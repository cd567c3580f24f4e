using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelnoZo.Core.Settings;

/// <summary>
/// Écrit les réglages de l'utilisateur, une clé racine à la fois, dans le fichier JSON que la
/// configuration relit au démarrage.
/// </summary>
public sealed class SettingsStore(HubPaths paths)
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    // Serializes read-modify-write cycles so that concurrent saves keep each other's keys.
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task SetAsync(string key, JsonNode? value)
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            var file = paths.SettingsFile;
            var root = File.Exists(file)
                ? JsonNode.Parse(await File.ReadAllTextAsync(file).ConfigureAwait(false)) as JsonObject ?? []
                : [];
            // A node belongs to one parent only, so a value already held elsewhere is copied.
            root[key] = value?.Parent is null ? value : value.DeepClone();

            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            var temp = file + ".tmp";
            await File.WriteAllTextAsync(temp, root.ToJsonString(Indented)).ConfigureAwait(false);
            File.Move(temp, file, overwrite: true);
        }
        finally
        {
            _gate.Release();
        }
    }
}
