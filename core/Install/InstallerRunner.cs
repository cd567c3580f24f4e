using System.Diagnostics;
using Microsoft.Win32;

namespace SelnoZo.Core.Install;

/// <summary>Lance les installateurs et désinstallateurs, et retire les inscriptions de désinstallation.</summary>
public sealed class InstallerRunner
{
    internal const string UninstallRoot = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

    /// <summary>Exécute un installateur téléchargé et rend son code de sortie.</summary>
    public Task<int> RunInstallerAsync(string installer, string? arguments) =>
        RunAsync(new ProcessStartInfo(installer, arguments ?? "")
        {
            WorkingDirectory = Path.GetDirectoryName(installer),
        });

    /// <summary>Exécute la commande de désinstallation inscrite par le produit.</summary>
    public Task<int> RunUninstallerAsync(string command) =>
        RunAsync(new ProcessStartInfo("cmd.exe", $"/s /c \"{command}\""));

    /// <summary>Supprime une inscription de désinstallation (une clé absente est ignorée).</summary>
    public void DeleteEntry(RegistryEntry entry)
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException();

        using var root = (entry.Machine ? Registry.LocalMachine : Registry.CurrentUser).OpenSubKey(UninstallRoot, writable: true);
        root?.DeleteSubKeyTree(entry.Key, throwOnMissingSubKey: false);
    }

    private static async Task<int> RunAsync(ProcessStartInfo start)
    {
        // Through the shell, so an installer that asks for elevation gets its prompt.
        start.UseShellExecute = true;
        using var process = Process.Start(start) ?? throw new InvalidOperationException(start.FileName);
        await process.WaitForExitAsync().ConfigureAwait(false);
        return process.ExitCode;
    }
}
