using System.Globalization;
using System.Runtime.CompilerServices;

namespace SelnoZo.App.Localization;

/// <summary>
/// Les textes de l'interface utilisés par le code, un membre par clé de <c>Strings.tsv</c> ; les
/// textes à arguments sont des méthodes.
/// </summary>
public static class Strings
{
    private static string T([CallerMemberName] string key = "") => LocalizationSource.Instance[key];

    private static string F(object?[] args, [CallerMemberName] string key = "") =>
        string.Format(CultureInfo.CurrentCulture, T(key), args);

    public static string Catalog_Error_Unreachable => T();
    public static string Catalog_Error_Unreadable(string message) => F([message]);
    public static string Common_Cancel => T();
    public static string Confirm_Uninstall_Title => T();
    public static string Confirm_Uninstall_Content(string productName) => F([productName]);
    public static string Confirm_Uninstall_Primary => T();
    public static string Confirm_Duplicate_Title => T();
    public static string Confirm_Duplicate_Content(string productName, string description) => F([productName, description]);
    public static string Confirm_Duplicate_Primary => T();
    public static string Confirm_Repair_Title => T();
    public static string Confirm_Repair_Content(string productName, string version) => F([productName, version]);
    public static string Confirm_Repair_Primary => T();
    public static string Confirm_RegistryRemoval_Title => T();
    public static string Confirm_RegistryRemoval_Content(string productName, string registryKey) => F([productName, registryKey]);
    public static string Confirm_RegistryRemoval_Primary => T();
    public static string Confirm_VersionChange_Title => T();
    public static string Confirm_VersionChange_Content(string productName, string installedVersion, string targetVersion) => F([productName, installedVersion, targetVersion]);
    public static string Confirm_VersionChange_Primary => T();
    public static string Tray_Tooltip => T();
    public static string Tray_Tooltip_Updates(int count, string names) => F([count, names]);
    public static string Item_Action_Install => T();
    public static string Item_Action_Update => T();
    public static string Item_Action_Play => T();
    public static string Item_Action_Running => T();
    public static string Item_Action_Repair => T();
    public static string Item_Action_NoDiskSpace => T();
    public static string Item_Version(string version) => F([version]);
    public static string Item_Version_Update(string installed, string latest) => F([installed, latest]);
    public static string History_Action_Install => T();
    public static string History_Action_Installed => T();
    public static string History_Action_Repair => T();
    public static string History_Label_Installed => T();
    public static string History_Label_InstalledLatest => T();
    public static string History_Label_Latest => T();
    public static string Downloads_Empty => T();
    public static string Job_Queued => T();
    public static string Job_Pausing => T();
    public static string Job_Paused => T();
    public static string Job_Paused_Detail => T();
    public static string Job_Cancelling => T();
    public static string Job_Cancelled => T();
    public static string Job_Cancelled_Detail => T();
    public static string Job_Failed => T();
    public static string Job_Failed_Integrity => T();
    public static string Job_Failed_ExitCode(int code) => F([code]);
    public static string Job_Failed_Error(string message) => F([message]);
    public static string Job_Installed => T();
    public static string Job_Phase_Downloading => T();
    public static string Job_Phase_Verifying => T();
    public static string Job_Phase_Installing => T();
    public static string Job_Phase_Finalizing => T();
    public static string Job_Download_Detail(string received, string total, string speed, string eta) => F([received, total, speed, eta]);
    public static string Job_Installing_Detail => T();
    public static string Size_Units => T();
    public static string HubUpdate_Checking => T();
    public static string HubUpdate_Downloading => T();
    public static string HubUpdate_Failed => T();
    public static string HubUpdate_UpToDate => T();
    public static string HubUpdate_Available(string? version) => F([version]);
    public static string HubUpdate_BusyInstalling => T();
    public static string Settings_Language_System => T();
    public static string Settings_Theme_System => T();
    public static string Settings_Theme_Light => T();
    public static string Settings_Theme_Dark => T();
    public static string Settings_Channel_Stable => T();
    public static string Settings_Channel_Beta => T();
    public static string Settings_Version(string version) => F([version]);
    public static string Settings_Version_Unknown => T();
    public static string Toast_Title => T();
    public static string Toast_OneUpdate => T();
    public static string Toast_ManyUpdates(int count) => F([count]);
    public static string Toast_OneOther => T();
    public static string Toast_ManyOthers(int count) => F([count]);
    public static string Toast_HubOnly_Title => T();
    public static string Toast_HubOnly_Body(string version) => F([version]);
    public static string Toast_SeeUpdates => T();
    public static string Toast_OpenSettings => T();
}
