using System.Windows;

namespace SelnoZo.App.Views;

/// <summary>
/// Notification d'information : les produits à mettre à jour, et la nouvelle
/// version du Hub quand une version plus récente existe. Elle s'efface d'un
/// clic.
/// </summary>
public partial class UpdateToastWindow : Window
{
    const double ScreenGap = 12;

    public UpdateToastWindow(IReadOnlyList<string> products, string? hubVersion)
    {
        InitializeComponent();

        var hasProducts = products.Count > 0;
        var hasHub = hubVersion is not null;

        // When there is no product, the title is the hub-only title. The count-based titles are
        // used only for products without a hub version.
        TitleText.Text = (hasProducts, hasHub) switch
        {
            (true, true) => Localization.Strings.Toast_Title,
            (false, _) => Localization.Strings.Toast_HubOnly_Title,
            _ when products.Count == 1 => Localization.Strings.Toast_OneUpdate,
            _ => Localization.Strings.Toast_ManyUpdates(products.Count),
        };

        if (hasProducts)
        {
            BodyText.Text = Describe(products);
            ProductSection.Visibility = Visibility.Visible;
        }

        if (hasHub)
        {
            // hasHub guarantees the version is not null here.
            HubText.Text = Localization.Strings.Toast_HubOnly_Body(hubVersion!);
            HubSection.Visibility = Visibility.Visible;
        }

        // Deux enjeux, quand il y en a deux : la bibliothèque pour les
        // mises à jour, les réglages pour le Hub.
        if (hasProducts && hasHub)
        {
            ProductHeader.Visibility = Visibility.Visible;
            HubHeader.Visibility = Visibility.Visible;
        }

        // Products take priority; the settings button appears only for a hub-only notification.
        // This matches the branch in MainWindow.
        ActionButton.Content = hasProducts ? Localization.Strings.Toast_SeeUpdates : Localization.Strings.Toast_OpenSettings;

        // The height is only known after layout and changes with the text, so the position is
        // recomputed on every resize.
        SizeChanged += (_, _) => MoveToCorner();
        Loaded += (_, _) => MoveToCorner();
    }

    /// <summary>
    /// Demandé quand l'utilisateur veut y donner suite : affiche la
    /// bibliothèque sur les mises à jour ou les paramètres sur la nouvelle
    /// version, selon les enjeux de la notification.
    /// </summary>
    public event EventHandler? OpenRequested;

    /// <summary>
    /// Énonce les produits concernés : tous jusqu'à quatre, ensuite les
    /// premiers puis le décompte des autres.
    /// </summary>
    static string Describe(IReadOnlyList<string> products)
    {
        // At the limit, all are listed: 4 products give "a, b, c, d"; 6 give the first four
        // followed by the count of 2 others.
        if (products.Count <= 4)
            return string.Join(", ", products);

        var others = products.Count - 4;
        return string.Join(", ", products.Take(4)) + (others == 1
            ? Localization.Strings.Toast_OneOther
            : Localization.Strings.Toast_ManyOthers(others));
    }

    void MoveToCorner()
    {
        var area = SystemParameters.WorkArea;
        // Width is used for the horizontal position but ActualHeight for the vertical one, so only
        // the vertical position follows the laid-out size.
        Left = area.Right - Width - ScreenGap;
        Top = area.Bottom - ActualHeight - ScreenGap;
    }

    void OnDismiss(object sender, RoutedEventArgs e) => Close();

    void OnOpen(object sender, RoutedEventArgs e)
    {
        // Raised before Close, so the handler runs while the notification is still open.
        OpenRequested?.Invoke(this, EventArgs.Empty);
        Close();
    }
}
