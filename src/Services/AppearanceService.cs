using System.Windows;
using Microsoft.Extensions.Options;
using SelnoZo.Core;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace SelnoZo.App.Services;

/// <summary>
/// Applique le thème de l'interface (fond Mica) : système, clair ou
/// sombre, choisi dans les réglages puis persisté.
/// </summary>
/// <remarks>
/// C'est ce service qui centralise l'application du fond, pour ne pas disperser les
/// appels <c>SystemThemeWatcher</c> dans chaque fenêtre.
/// </remarks>
public sealed class AppearanceService
{
    private Window? _window;

    public AppearanceService(IOptions<HubOptions> options)
    {
        // An unknown or null stored theme becomes "System" from the start.
        Current = Normalize(options.Value.Theme);
    }

    /// <summary>Valeur persistée du thème actif (<see cref="ThemePreferences"/>).</summary>
    public string Current { get; private set; }

    /// <summary>Attache la fenêtre suivie pour le changement de thème à chaud (thème système).</summary>
    public void Attach(Window window)
    {
        _window = window;
        // Applied again now that a window exists, so a "System" choice can start live watching on
        // it.
        Apply(Current);
    }

    /// <summary>Applique et retient un thème ; une valeur inconnue retombe sur suivi du système.</summary>
    public void Apply(string theme)
    {
        Current = Normalize(theme);

        if (ThemePreferences.Matches(Current, "System"))
        {
            ApplicationThemeManager.ApplySystemTheme();
            if (_window is not null)
            {
                // Before Attach there is no window, so the system theme is applied once without
                // following later changes.
                SystemThemeWatcher.Watch(_window, WindowBackdropType.Mica, true);
            }

            return;
        }

        if (_window is not null)
        {
            // Stops live watching so a later change of the system theme does not override the
            // explicit choice.
            SystemThemeWatcher.UnWatch(_window);
        }

        // After normalisation any known value other than "System" or "Light" is applied as Dark.
        ApplicationThemeManager.Apply(
            ThemePreferences.Matches(Current, "Light") ? ApplicationTheme.Light : ApplicationTheme.Dark,
            WindowBackdropType.Mica,
            updateAccent: true);
    }

    private static string Normalize(string? theme) =>
        ThemePreferences.IsKnown(theme) ? theme! : "System";
}
