/*
 * Holds one release row for a version history list, pairing the release with display strings and
 * status flags, and derives from those flags the action caption, badge text and whether notes
 * exist.
 */
using SelnoZo.App.Localization;
using SelnoZo.Core.Models;

namespace SelnoZo.App.ViewModels;

public sealed record ReleaseHistoryItem(
    string Version,
    string VersionText,
    string Date,
    string Size,
    Release Release,
    bool IsInstalled,
    bool CanInstall,
    bool HasEnoughDiskSpace,
    bool IsDamaged,
    bool IsLatest,
    bool IsBeta,
    string ReleaseNotes)
{
    public string ActionText
    {
        get
        {
            if (IsInstalled)
            {
                // An installed release offers repair when damaged and otherwise reads as
                // installed.
                return IsDamaged ? Strings.History_Action_Repair : Strings.History_Action_Installed;
            }

            // CanInstall is not consulted here; only disk space decides the caption.
            return HasEnoughDiskSpace ? Strings.History_Action_Install : Strings.Item_Action_NoDiskSpace;
        }
    }

    public string? Label
    {
        get
        {
            // A release neither installed nor latest gets a null label.
            return (IsInstalled, IsLatest) switch
            {
                (true, true) => Strings.History_Label_InstalledLatest,
                (true, false) => Strings.History_Label_Installed,
                (false, true) => Strings.History_Label_Latest,
                _ => null,
            };
        }
    }

    /// <summary>
    /// Notes made only of whitespace count as no details.
    /// </summary>
    public bool HasDetails => !string.IsNullOrWhiteSpace(ReleaseNotes);
}
