/*
 * WPF UI page that receives its view model through the constructor and exposes it as the binding
 * source.
 */
using System.Windows;
using System.Windows.Controls;
using SelnoZo.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.Views.Pages;

public partial class ProductDetailPage : Page, INavigableView<ProductDetailViewModel>
{
    public ProductDetailPage(ProductDetailViewModel viewModel)
    {
        this.ViewModel = viewModel;
        // Bindings resolve against the page, so XAML paths go through ViewModel.
        DataContext = this;
        InitializeComponent();
    }

    public ProductDetailViewModel ViewModel { get; }

    private void OnInstallVersionClick(object sender, RoutedEventArgs e)
    {
        // Marks the routed click handled, so it stops bubbling to ancestor elements.
        e.Handled = true;
    }
}
