namespace SelnoZo.Core.Versioning;

/// <summary>Numéros de version des produits et du Hub ("1.2.0.0"), comparés partie par partie.</summary>
public static class ProductVersion
{
    /// <summary>L'ordre de <see cref="Compare"/>, pour trier ou chercher la plus récente.</summary>
    public static readonly IComparer<string> Order = Comparer<string>.Create(Compare);

    /// <summary>Forme affichée : les zéros finaux tombent, en gardant au moins majeur.mineur.</summary>
    public static string Shorten(string version)
    {
        var parts = version.Split('.').ToList();
        while (parts.Count > 2 && parts[^1] == "0")
            parts.RemoveAt(parts.Count - 1);
        return string.Join('.', parts);
    }

    /// <summary>Ordre numérique : "1.10" passe après "1.9", une partie absente vaut zéro.</summary>
    public static int Compare(string? left, string? right)
    {
        var a = Parse(left);
        var b = Parse(right);
        for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            var order = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
            if (order != 0)
                return order;
        }

        return 0;
    }

    public static bool IsNewer(string? candidate, string? current) => Compare(candidate, current) > 0;

    private static long[] Parse(string? version) =>
        (version ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => long.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : 0)
            .ToArray();
}
