namespace SelnoZo.App.Services;

/// <summary>Les confirmations demandées avant les actions qui touchent à une installation.</summary>
public interface IConfirmationService
{
    Task<bool> ConfirmUninstallAsync(string productName);

    Task<bool> ConfirmDuplicateRemovalAsync(string productName, string description);

    Task<bool> ConfirmRepairAsync(string productName, string version);

    Task<bool> ConfirmRegistryRemovalAsync(string productName, string registryKey);

    Task<bool> ConfirmVersionChangeAsync(string productName, string targetVersion, string installedVersion);
}
