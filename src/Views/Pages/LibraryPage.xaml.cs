using System.Windows;
using System.Windows.Controls;
using SelnoZo.App.ViewModels;
using Wpf.Ui.Abstractions.Controls;

namespace SelnoZo.App.Views.Pages;

/// <summary>
/// La bibliothèque : les produits installés, et les mises à jour disponibles.
/// </summary>
public partial class LibraryPage : Page, INavigableView<LibraryViewModel>
{
    public LibraryPage(LibraryViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        // DataContext is set before InitializeComponent, so the bindings resolve against the page
        // from the start.
        InitializeComponent();
    }

    public LibraryViewModel ViewModel { get; }

    /// <summary>
    /// Amène la zone des mises à jour à l'écran, quand elle est affichée.
    /// </summary>
    public void BringUpdateSectionIntoView()
    {
        // A hidden section is not scrolled to, so the call has no effect when there are no
        // updates.
        if (UpdateSection.Visibility == Visibility.Visible)
            UpdateSection.BringIntoView();
    }
}
