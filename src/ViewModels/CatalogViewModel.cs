using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Wpf.Ui;
using SelnoZo.App.Converters;
using SelnoZo.App.Localization;
using Wpf.Ui.Abstractions.Controls;
using SelnoZo.App.Services;
using SelnoZo.App.Views.Pages;
using SelnoZo.Core;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Install;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Update;
using Application = System.Windows.Application;

namespace SelnoZo.App.ViewModels;

/// <summary>
/// Représente la bibliothèque locale de l'utilisateur sur l'ordinateur, qui recense tous les jeux et
/// programmes Quarevo présents. Les produits se divisent en deux groupes distincts : ceux déjà installés, et
/// ceux encore téléchargeables. Un produit installé reste toujours présent ici, qu'il soit à jour ou non.
///
/// Sa présence et le recensement des produits installés changent en direct, en réaction aux installations
/// ou désinstallations qui aboutissent.
/// </summary>
public sealed partial class CatalogViewModel : ObservableObject
{
	private readonly ICatalogService _catalog;
	private readonly IOptions<HubOptions> _options;
	private readonly ProductDetailViewModel _detail;
	private readonly INavigationService _navigation;

	private readonly InstallManager _installs;
	private readonly InstalledProductScanner _scanner;
	private readonly IGameLauncher _launcher;
	private readonly IConfirmationService _confirmations;
	private readonly UpdateNotifier _updates;
	private readonly ILogger<CatalogViewModel> _logger;

	private readonly List<ProductItemViewModel> _all = [];

	private bool _loadedOnce;
	private bool _applying;
	private Exception? _loadError;

	public CatalogViewModel(
		ICatalogService catalog,
		IOptions<HubOptions> options,
		ProductDetailViewModel detail,
		INavigationService navigation,
		InstallManager installs,
		InstalledProductScanner scanner,
		IGameLauncher launcher,
		IConfirmationService confirmations,
		UpdateNotifier updates,
		LocalizationService localization,
		ILogger<CatalogViewModel> logger)
	{
		_updates = updates;
		_catalog = catalog;
		_options = options;
		_detail = detail;
		_navigation = navigation;
		_installs = installs;
		_scanner = scanner;
		_launcher = launcher;
		_confirmations = confirmations;
		_logger = logger;

		// Le catalogue est une liste vivante, remise à jour en direct hors de tout rechargement, notamment en
		// réponse à un changement de langue toujours possible depuis les Réglages. Chaque carte relit alors son
		// libellé déjà localisé.
		localization.LanguageChanged += (_, _) =>
		{
			foreach (var product in _all)
				product.RefreshTexts();

			// Le message d'erreur a lui aussi été produit dans l'ancienne langue : il est reformulé dans la nouvelle.
			if (_loadError is not null)
				ErrorMessage = ErrorText(_loadError);
		};

		// Les jeux et programmes déjà installés, qui forment une partie intégrante de la bibliothèque locale,
		// se recensent depuis leurs traces laissées sur l'ordinateur plutôt qu'au clic sur un bouton.
		_installs.JobCompleted += async (_, _) => await ApplyScanAsync();
		// A job for a product not yet in the list is ignored here; RefreshAsync attaches it
		// through Find when the card is created.
		_installs.JobQueued += (_, job) =>
			_all.FirstOrDefault(p => p.Id == job.ProductId)?.Attach(job);

		// Le lancement ou l'arrêt d'un jeu ou programme fait en direct changer l'affichage, sans qu'un
		// recensement ne repasse.
		_launcher.RunningChanged += (_, _) => Application.Current?.Dispatcher.InvokeAsync(() =>
		{
			foreach (var product in _all)
				product.UpdateRunning();
		});
	}

	[ObservableProperty] public partial bool IsLoading { get; set; }
	[ObservableProperty] public partial bool IsOffline { get; set; }
	[ObservableProperty] public partial string? ErrorMessage { get; set; }

	// Chaque section de la page est présentée côte à côte, avec une liste propre pour l'alimenter au lieu d'une
	// seule grille filtrée, sans avoir à filtrer l'ensemble du catalogue à chaque notification de changement.
	public ObservableCollection<ProductItemViewModel> Installed { get; } = [];
	public ObservableCollection<ProductItemViewModel> Available { get; } = [];
	public ObservableCollection<ProductItemViewModel> Outdated { get; } = [];
	public ObservableCollection<ProductItemViewModel> UpToDate { get; } = [];

	/// <summary>
	/// Le catalogue ne se charge qu'une fois, à la première affichage de la page : il n'est pas remis à jour
	/// assez souvent pour justifier un second chargement à chaque fois que l'utilisateur y revient.
	/// </summary>
	public async Task EnsureLoadedAsync()
	{
		if (!_loadedOnce)
			await RefreshAsync();
	}

	[RelayCommand]
	private void ShowDetails(ProductItemViewModel? product)
	{
		if (product is null)
			return;

		// Loaded before navigating so the detail page has its product when it appears.
		_detail.Load(product);
		_navigation.Navigate(typeof(ProductDetailPage));
	}

	[RelayCommand]
	private async Task RefreshAsync()
	{
		// A refresh requested while one is running returns at once without waiting for it, so
		// EnsureLoadedAsync called during a load can return before the catalogue is filled.
		if (IsLoading)
			return;

		IsLoading = true;
		ErrorMessage = null;
		_loadError = null;

		IconUrlConverter.Clear();

		try
		{
			var snapshot = await _catalog.GetCatalogAsync();

			// Discarded cards must stop calling Partition, and the handler would otherwise keep
			// them referenced.
			foreach (var old in _all)
				old.PropertyChanged -= OnProductChanged;

			_all.Clear();
			foreach (var entry in snapshot.Entries)
			{
				var vm = new ProductItemViewModel(entry, _options.Value.Channel,
					_installs, _launcher, _confirmations, p => ShowDetailsCommand.Execute(p));

				// Une installation, restauration ou désinstallation en cours pendant ce rechargement (ou
				// terminée peu avant) doit reprendre la main sur l'affichage plutôt que d'attendre un
				// événement déjà manqué.
				if (_installs.Find(entry.Product.Id) is { } job)
					vm.Attach(job);

				vm.PropertyChanged += OnProductChanged;
				_all.Add(vm);
			}

			await ApplyScanAsync();
			// Left unchanged when the read fails, so it keeps its previous value.
			IsOffline = snapshot.IsStale;
			// Set only after a successful read and scan, so a failed load is tried again on the
			// next EnsureLoadedAsync.
			_loadedOnce = true;
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Lecture du catalogue impossible");
			_loadError = ex;
			ErrorMessage = ErrorText(ex);
		}
		finally
		{
			IsLoading = false;
		}
	}

	// A network failure gets a fixed message; any other exception shows its own message.
	private static string ErrorText(Exception ex) => ex is HttpRequestException
		? Strings.Catalog_Error_Unreachable
		: Strings.Catalog_Error_Unreadable(ex.Message);

	/// <summary>
	/// Recense ce qui est déjà installé sur l'ordinateur pour compléter l'affichage laissé par la lecture du
	/// catalogue, puis répartit chaque produit entre les quatre listes.
	/// </summary>
	private async Task ApplyScanAsync()
	{
		var states = await _scanner.ScanAsync(Scannable());

		// Poser un état ne doit retraiter la répartition qu'une seule fois, à la fin de la passe complète.
		_applying = true;
		try
		{
			foreach (var vm in _all)
				vm.ApplyInstalled(states.GetValueOrDefault(vm.Id));
		}
		finally
		{
			_applying = false;
		}

		Partition();
		PublishUpdateCount();
	}

	/// <summary>
	/// Les produits sur lesquels le recensement de la bibliothèque se fonde : ceux qui disposent d'une
	/// dernière version publiée.
	/// </summary>
	private IEnumerable<ScannableProduct> Scannable() =>
		_all.Where(p => p.LatestRelease is not null).Select(p => new ScannableProduct(
			p.Id,
			p.LatestRelease!.Version,
			p.LatestRelease.Install,
			p.Entry.Manifest?.AdditionalRegistryKeys,
			p.Entry.Manifest?.Releases));

	/// <summary>
	/// Une installation, restauration ou désinstallation en cours peut modifier <c>IsInstalled</c> ou
	/// <c>HasUpdate</c> depuis une page quelconque, sans jamais relancer ce recensement lui-même.
	/// </summary>
	private void OnProductChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// While ApplyScanAsync sets states, every card raises IsInstalled or HasUpdate in turn;
		// the single Partition after the loop covers them all instead of one pass per card.
		if (_applying)
			return;

		if (e.PropertyName is nameof(ProductItemViewModel.IsInstalled) or nameof(ProductItemViewModel.HasUpdate))
			Partition();
	}

	/// <summary>
	/// Sépare chaque produit en quatre listes : ceux installés, ceux encore téléchargeables, ceux installés
	/// mais périmés et ceux installés et à jour.
	///
	/// Chaque liste n'est retouchée que si sa composition a réellement changé.
	/// </summary>
	private void Partition()
	{
		// Installed and Available are complements: each product sits in exactly one of them.
		Sync(Installed, _all.Where(p => p.IsInstalled));
		Sync(Available, _all.Where(p => !p.IsInstalled));
		// Outdated and UpToDate split Installed; a product that is not installed appears in
		// neither, whatever HasUpdate says.
		Sync(Outdated, _all.Where(p => p is { IsInstalled: true, HasUpdate: true }));
		Sync(UpToDate, _all.Where(p => p is { IsInstalled: true, HasUpdate: false }));

		HasInstalled = Installed.Count > 0;
		HasAvailable = Available.Count > 0;
		HasOutdated = Outdated.Count > 0;
		HasUpToDate = UpToDate.Count > 0;
		HasAnyProduct = _all.Count > 0;
	}

	[ObservableProperty] public partial bool HasAnyProduct { get; set; }
	[ObservableProperty] public partial bool HasInstalled { get; set; }
	[ObservableProperty] public partial bool HasAvailable { get; set; }
	[ObservableProperty] public partial bool HasOutdated { get; set; }
	[ObservableProperty] public partial bool HasUpToDate { get; set; }

	private static void Sync(ObservableCollection<ProductItemViewModel> target, IEnumerable<ProductItemViewModel> source)
	{
		// Materialized once so the comparison and the refill use the same items, in catalogue
		// order.
		var wanted = source.ToList();
		// Default equality of the view models; when unchanged, no Reset and no Add notifications
		// reach the bound list.
		if (target.SequenceEqual(wanted))
			return;

		target.Clear();
		foreach (var item in wanted)
			target.Add(item);
	}

	private void PublishUpdateCount()
	{
		// Names come from every product with HasUpdate, in catalogue order.
		_updates.Update(_all.Where(p => p.HasUpdate).Select(p => p.Name));
	}
}
