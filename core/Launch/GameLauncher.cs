/*
 * Starts a product's executable and keeps its id in a shared set until the process exits, raising
 * RunningChanged after each successful start and each exit. Exited is raised on another thread, so
 * every access to the set takes its lock.
 */
using System.Diagnostics;

namespace SelnoZo.Core.Launch;

public interface IGameLauncher
{
    /// <summary>Les produits lancés dont le processus tourne encore.</summary>
    IReadOnlyCollection<string> Running { get; }

    /// <summary>Levé avec l'identifiant du produit quand il démarre ou s'arrête.</summary>
    event EventHandler<string>? RunningChanged;

    void Launch(string productId, string executablePath);
}

/// <summary>Lance l'exécutable d'un produit et le garde parmi <see cref="Running"/> jusqu'à sa sortie.</summary>
public sealed class GameLauncher : IGameLauncher
{
    /// <summary>
    /// Ids compare without case, and a second launch of the same product shares one entry, so the
    /// first of its processes to exit removes it.
    /// </summary>
    private readonly HashSet<string> _running = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyCollection<string> Running
    {
        get
        {
            // Returns a copy made under the lock, so callers can enumerate it while processes
            // exit.
            lock (_running)
                return _running.ToList();
        }
    }

    public event EventHandler<string>? RunningChanged;

    public void Launch(string productId, string executablePath)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo(executablePath)
            {
                WorkingDirectory = Path.GetDirectoryName(executablePath),
                UseShellExecute = false,
            },
            EnableRaisingEvents = true,
        };
        process.Exited += (_, _) =>
        {
            lock (_running)
                _running.Remove(productId);
            process.Dispose();
            RunningChanged?.Invoke(this, productId);
        };

        // Added before Start so that an early exit still finds the id to remove.
        lock (_running)
            _running.Add(productId);
        try
        {
            process.Start();
        }
        catch
        {
            // A failed start undoes the add and rethrows without raising RunningChanged.
            lock (_running)
                _running.Remove(productId);
            process.Dispose();
            throw;
        }

        RunningChanged?.Invoke(this, productId);
    }
}
