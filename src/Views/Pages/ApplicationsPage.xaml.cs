using System.Windows.Controls;
using SelnoZo.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.Views.Pages;

/// <summary>
/// La vue d'ensemble des produits, produits installés ou non.
/// </summary>
public partial class ApplicationsPage : Page, INavigableView<ApplicationsViewModel>
{
    public ApplicationsPage(ApplicationsViewModel viewModel)
    {
        ViewModel = viewModel;
        // DataContext is the page itself, so the bindings go through ViewModel.
        DataContext = this;
        InitializeComponent();
    }

    public ApplicationsViewModel ViewModel { get; }
}
