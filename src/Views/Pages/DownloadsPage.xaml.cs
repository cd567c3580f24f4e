using System.Windows.Controls;
using SelnoZo.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.Views.Pages;

/// <summary>
/// La file des téléchargements de produits en cours.
/// </summary>
public partial class DownloadsPage : Page, INavigableView<DownloadsViewModel>
{
    public DownloadsPage(DownloadsViewModel viewModel)
    {
        ViewModel = viewModel;
        // Bindings start from the page, then reach its ViewModel.
        DataContext = this;
        InitializeComponent();
    }

    public DownloadsViewModel ViewModel { get; }
}
