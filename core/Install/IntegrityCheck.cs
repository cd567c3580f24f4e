/*
 * Checks a downloaded file against the size and SHA-256 hash published for its release, hashing
 * only a file whose length already matches.
 */
using System.Security.Cryptography;

namespace SelnoZo.Core.Install;

/// <summary>Contrôle d'un fichier téléchargé : sa taille, puis son empreinte SHA-256.</summary>
public static class IntegrityCheck
{
    public static async Task<bool> VerifyAsync(string path, long size, string sha256, CancellationToken cancellationToken = default)
    {
        // A missing file or a wrong length fails at once, with no read of the content.
        if (!File.Exists(path) || new FileInfo(path).Length != size)
            return false;

        await using var stream = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
        // ToHexString yields uppercase hex, so the comparison ignores case and accepts a lowercase
        // published hash.
        return string.Equals(Convert.ToHexString(hash), sha256, StringComparison.OrdinalIgnoreCase);
    }
}
