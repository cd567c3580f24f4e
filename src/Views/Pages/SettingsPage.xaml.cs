/*
 * Settings page that receives the settings view model and the Hub update view model by injection,
 * then sets itself as DataContext so its markup binds through both properties.
 */
using System.Windows.Controls;
using SelnoZo.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.Views.Pages;

/// <summary>
/// Les paramètres du Hub.
/// </summary>
public partial class SettingsPage : Page, INavigableView<SettingsViewModel>
{
    public SettingsPage(SettingsViewModel viewModel, HubUpdateViewModel hubUpdate)
    {
        ViewModel = viewModel;
        HubUpdate = hubUpdate;
        DataContext = this;
        InitializeComponent();
    }

    public SettingsViewModel ViewModel { get; }

    public HubUpdateViewModel HubUpdate { get; }
}
