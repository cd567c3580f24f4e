using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace SelnoZo.App.Localization;

/// <summary>
/// Table des textes de l'interface (<c>Strings.tsv</c> : une clé, puis une colonne par langue, le
/// français en premier comme langue neutre). L'indexeur suit la culture d'interface courante et
/// se signale à chaque changement de langue, pour que les liaisons XAML suivent.
/// </summary>
public sealed class LocalizationSource : INotifyPropertyChanged
{
    private readonly string[] _languages;
    private readonly Dictionary<string, string[]> _texts = [];

    private LocalizationSource()
    {
        using var stream = typeof(LocalizationSource).Assembly.GetManifestResourceStream("SelnoZo.App.Localization.Strings.tsv")!;
        using var reader = new StreamReader(stream);
        _languages = reader.ReadLine()!.Split('\t')[1..];
        while (reader.ReadLine() is { } line)
        {
            var cells = line.Split('\t');
            if (cells.Length > 1)
                _texts[cells[0]] = cells[1..].Select(t => t.Replace("\\n", "\n")).ToArray();
        }
    }

    public static LocalizationSource Instance { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Le texte de la clé dans la langue courante, en français à défaut ; la clé elle-même si elle manque.</summary>
    public string this[string key]
    {
        get
        {
            if (!_texts.TryGetValue(key, out var texts))
                return key;
            var column = Array.IndexOf(_languages, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            return column >= 0 && column < texts.Length && texts[column].Length > 0 ? texts[column] : texts[0];
        }
    }

    internal void Refresh() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
}
