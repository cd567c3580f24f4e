namespace SelnoZo.Core;

/// <summary>Valeurs persistées du thème : System, Light ou Dark, sans égard à la casse.</summary>
public static class ThemePreferences
{
    private static readonly string[] Values = ["System", "Light", "Dark"];

    public static bool IsKnown(string? theme) => Values.Any(v => Matches(theme, v));

    public static bool Matches(string? theme, string value) =>
        string.Equals(theme, value, StringComparison.OrdinalIgnoreCase);
}

/// <summary>Valeurs persistées de la langue : "System" ou un nom de culture.</summary>
public static class LanguagePreferences
{
    public static bool Matches(string? language, string value) =>
        string.Equals(language, value, StringComparison.OrdinalIgnoreCase);
}
