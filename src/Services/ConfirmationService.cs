/*
 * Asks the user to confirm an uninstall, a duplicate removal, a repair, a registry removal or a
 * version change, each through a simple content dialog from the injected dialog service. Every
 * method fills the title, body and button texts from localized strings, makes Cancel both the
 * close button and the default button, and returns true only when the primary button was chosen.
 */
using SelnoZo.App.Localization;
using SelnoZo.Core.Versioning;
using Wpf.Ui;
using Wpf.Ui.Controls;
using Wpf.Ui.Extensions;

namespace SelnoZo.App.Services;

/// <summary>Confirmations shown as content dialogs.</summary>
public sealed class ConfirmationService : IConfirmationService
{
    /// <summary>
    /// The dialog service that displays every confirmation; it is set once by the constructor.
    /// </summary>
    private readonly IContentDialogService _dialogs;

    public ConfirmationService(IContentDialogService dialogs) => _dialogs = dialogs;

    /// <summary>
    /// Closing the dialog or pressing Cancel yields a result other than Primary, so the method
    /// returns false.
    /// </summary>
    public async Task<bool> ConfirmUninstallAsync(string productName) =>
        await _dialogs.ShowSimpleDialogAsync(new SimpleContentDialogCreateOptions
        {
            Title = Strings.Confirm_Uninstall_Title,
            Content = Strings.Confirm_Uninstall_Content(productName),
            PrimaryButtonText = Strings.Confirm_Uninstall_Primary,
            CloseButtonText = Strings.Common_Cancel,
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;

    /// <summary>
    /// The description is placed into the localized body exactly as given, next to the product
    /// name.
    /// </summary>
    public async Task<bool> ConfirmDuplicateRemovalAsync(string productName, string description) =>
        await _dialogs.ShowSimpleDialogAsync(new SimpleContentDialogCreateOptions
        {
            Title = Strings.Confirm_Duplicate_Title,
            Content = Strings.Confirm_Duplicate_Content(productName, description),
            PrimaryButtonText = Strings.Confirm_Duplicate_Primary,
            CloseButtonText = Strings.Common_Cancel,
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;

    /// <summary>
    /// Unlike the version-change dialog, this one shows the version exactly as passed, without
    /// shortening it.
    /// </summary>
    public async Task<bool> ConfirmRepairAsync(string productName, string version) =>
        await _dialogs.ShowSimpleDialogAsync(new SimpleContentDialogCreateOptions
        {
            Title = Strings.Confirm_Repair_Title,
            Content = Strings.Confirm_Repair_Content(productName, version),
            PrimaryButtonText = Strings.Confirm_Repair_Primary,
            CloseButtonText = Strings.Common_Cancel,
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;

    /// <summary>
    /// The registry key text is shown as given, so the user sees which key would be removed.
    /// </summary>
    public async Task<bool> ConfirmRegistryRemovalAsync(string productName, string registryKey) =>
        await _dialogs.ShowSimpleDialogAsync(new SimpleContentDialogCreateOptions
        {
            Title = Strings.Confirm_RegistryRemoval_Title,
            Content = Strings.Confirm_RegistryRemoval_Content(productName, registryKey),
            PrimaryButtonText = Strings.Confirm_RegistryRemoval_Primary,
            CloseButtonText = Strings.Common_Cancel,
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;

    /// <summary>
    /// The body receives the installed version before the target version, which is the reverse of
    /// the parameter order. Both versions are passed through ProductVersion.Shorten first.
    /// </summary>
    public async Task<bool> ConfirmVersionChangeAsync(
        string productName, string targetVersion, string installedVersion) =>
        await _dialogs.ShowSimpleDialogAsync(new SimpleContentDialogCreateOptions
        {
            Title = Strings.Confirm_VersionChange_Title,
            Content = Strings.Confirm_VersionChange_Content(
                productName,
                ProductVersion.Shorten(installedVersion),
                ProductVersion.Shorten(targetVersion)),
            PrimaryButtonText = Strings.Confirm_VersionChange_Primary,
            CloseButtonText = Strings.Common_Cancel,
            DefaultButton = ContentDialogButton.Close,
        }) == ContentDialogResult.Primary;
}
