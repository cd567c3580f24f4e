using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using SelnoZo.App.Localization;
using SelnoZo.App.Services;
using SelnoZo.App.ViewModels;
using SelnoZo.Core;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Download;
using SelnoZo.Core.Install;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Models;
using SelnoZo.Core.Settings;
using SelnoZo.Core.Update;

namespace SelnoZo.Tests;

public class AppTests
{
    private static readonly byte[] Package = new byte[400_000];

    private readonly TestServer _server = new();
    private readonly HubPaths _paths = TestServer.NewPaths();
    private readonly IOptions<HubOptions> _options = TestServer.Options();
    private readonly Confirmations _confirmations = new();
    private readonly InstallManager _installs;

    public AppTests()
    {
        _server.Files["/p.cmd"] = Package;
        var http = new HttpClient(_server);
        var hub = new HubUpdateService(http, new Downloader(http), _options, _paths, "1.0", NullLogger<HubUpdateService>.Instance);
        _installs = new InstallManager(new Downloader(http), new InstallerRunner(), _paths, _options, hub, NullLogger<InstallManager>.Instance);
        new LocalizationService(_options).Apply("fr");
    }

    [Fact]
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public async Task Install_resumes_the_download_verifies_it_and_runs_the_installer_silently()
    {
        // The installer is a script whose first half is already downloaded, so it stays executable here.
        var script = Encoding.ASCII.GetBytes("#!/bin/sh\necho \"$@\" > args.txt\n" + new string('#', 1000) + "\n");
        _server.Files["/p.cmd"] = script;
        var partial = Path.Combine(_paths.Downloads, "p-1.0.cmd");
        Directory.CreateDirectory(_paths.Downloads);
        await File.WriteAllBytesAsync(partial, script[..500]);
        File.SetUnixFileMode(partial, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        _options.Value.SilentInstall = true;
        var phases = new List<InstallPhase>();
        var completed = 0;
        _installs.JobQueued += (_, job) => job.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(InstallJob.Phase))
                phases.Add(job.Phase);
        };
        _installs.JobCompleted += (_, _) => completed++;

        await _installs.InstallAsync("p", "P", TestServer.Release("1.0", script));

        var job = Assert.Single(_installs.Jobs);
        Assert.Same(job, _installs.Find("p"));
        Assert.Equal(JobState.Installed, job.State);
        Assert.Equal([InstallPhase.Verifying, InstallPhase.Installing, InstallPhase.Finalizing], phases);
        Assert.Equal([500L], _server.RangeStarts);
        Assert.Equal("/S", (await File.ReadAllTextAsync(Path.Combine(_paths.Downloads, "args.txt"))).Trim());
        Assert.False(File.Exists(partial));
        Assert.Equal(1, completed);
    }

    [Fact]
    public async Task A_corrupt_download_fails_verification_with_its_text_before_any_installer()
    {
        await _installs.InstallAsync("p", "P", TestServer.Release("1.0", Package) with { Sha256 = "00" });

        var job = _installs.Jobs[0];
        Assert.Equal(JobState.Failed, job.State);
        Assert.Equal(InstallPhase.Verifying, job.Phase);
        Assert.Equal(Strings.Job_Failed_Integrity, job.DetailText);
        Assert.True(job.CanRetry);
        Assert.Empty(Directory.GetFiles(_paths.Downloads));
    }

    [Fact]
    public async Task Downloads_page_pauses_resumes_retries_and_cancels_while_the_badge_count_follows()
    {
        _server.DelayPerChunk = 10;
        var downloads = new DownloadsViewModel(_installs, new LocalizationService(_options));
        var main = new MainWindowViewModel(_installs);
        var run = _installs.InstallAsync("p", "P", TestServer.Release("1.0", Package) with { Sha256 = "00" });
        var job = _installs.Jobs[0];
        Assert.True(downloads.HasJobs);
        Assert.Equal(1, main.ActiveInstallCount);

        await TestServer.Until(() => job.Download is not null);
        downloads.PauseCommand.Execute(job);
        await TestServer.Until(() => job.State == JobState.Paused);
        var partial = new FileInfo(Path.Combine(_paths.Downloads, "p-1.0.cmd")).Length;
        Assert.InRange(partial, 1, Package.Length - 1);
        Assert.Equal(Strings.Job_Paused_Detail, job.DetailText);
        downloads.ResumeCommand.Execute(job);
        await run;
        Assert.Equal(partial, _server.RangeStarts[^1]);
        Assert.Equal(JobState.Failed, job.State);
        Assert.Equal(0, main.ActiveInstallCount);

        var retry = downloads.RetryCommand.ExecuteAsync(job);
        Assert.Equal(1, main.ActiveInstallCount);
        downloads.CancelCommand.Execute(job);
        await retry;
        Assert.Equal(JobState.Cancelled, job.State);
        Assert.False(job.CanRetry);
        Assert.Equal(0, main.ActiveInstallCount);
        downloads.ClearFinishedCommand.Execute(null);
        Assert.False(downloads.HasJobs);
    }

    [Fact]
    public void Card_offers_the_newest_release_of_its_channel_and_tells_an_update()
    {
        var stable = Card("stable");
        Assert.Equal("1.1", stable.LatestRelease!.Version);
        Assert.Equal("2.0", Card("beta").LatestRelease!.Version);
        Assert.Equal(Strings.Item_Action_Install, stable.ActionText);

        stable.ApplyInstalled(Installed("1.0"));
        Assert.True(stable.HasUpdate);
        Assert.Equal(Strings.Item_Action_Update, stable.ActionText);
        stable.ApplyInstalled(Installed("1.1.0"));
        Assert.False(stable.HasUpdate);
        Assert.Equal(Strings.Item_Action_Play, stable.ActionText);
    }

    [Fact]
    public async Task Detail_rows_follow_the_installed_state_and_another_version_asks_first()
    {
        var card = Card("stable");
        card.ApplyInstalled(Installed("1.0", damaged: true));
        var detail = new ProductDetailViewModel(_paths, new LocalizationService(_options));
        detail.Load(card);

        Assert.Equal(["2.0", "1.1", "1.0"], detail.History.Select(r => r.Version));
        var damaged = detail.History[2];
        Assert.True(damaged is { IsInstalled: true, IsDamaged: true, CanInstall: true, IsLatest: false });
        Assert.Equal(Strings.History_Action_Repair, damaged.ActionText);
        Assert.Equal(Strings.History_Label_Installed, damaged.Label);
        var latest = detail.History[1];
        Assert.True(latest is { IsInstalled: false, IsLatest: true, CanInstall: true, IsBeta: false });
        Assert.Equal((Strings.History_Action_Install, Strings.History_Label_Latest), (latest.ActionText, latest.Label));

        card.ApplyInstalled(Installed("1.1"));
        latest = detail.History[1];
        Assert.True(latest is { IsInstalled: true, IsDamaged: false, CanInstall: false });
        Assert.Equal((Strings.History_Action_Installed, Strings.History_Label_InstalledLatest), (latest.ActionText, latest.Label));
        Assert.True(detail.History[0].IsBeta);

        await detail.InstallVersionCommand.ExecuteAsync(detail.History[2]);
        Assert.Equal(["VersionChange P 1.0 1.1"], _confirmations.Asked);
        Assert.Empty(_installs.Jobs);
    }

    [Fact]
    public async Task Settings_apply_at_once_and_are_saved_under_their_keys()
    {
        var localization = new LocalizationService(_options);
        var settings = new SettingsViewModel(_paths, _options, new SettingsStore(_paths), new AppearanceService(_options),
            localization, new WindowsStartupService(), NullLogger<SettingsViewModel>.Instance);
        var labels = 0;
        settings.Themes[1].PropertyChanged += (_, _) => labels++;
        Assert.Equal("Clair", settings.Themes[1].Label);

        settings.SelectedLanguage = settings.Languages.Single(l => l.Value == "en");
        settings.SilentInstall = true;

        Assert.Equal("Queued", Strings.Job_Queued);
        Assert.Equal("Light", settings.Themes[1].Label);
        Assert.Equal(1, labels);
        Assert.True(_options.Value.SilentInstall);
        await TestServer.Until(() => File.Exists(_paths.SettingsFile)
            && File.ReadAllText(_paths.SettingsFile).Contains("\"Language\": \"en\"")
            && File.ReadAllText(_paths.SettingsFile).Contains("\"SilentInstall\": true"));
        localization.Apply("fr");
    }

    [Fact]
    public async Task Hub_update_banner_shows_a_staged_update_ready_for_restart()
    {
        var installer = Encoding.UTF8.GetBytes("setup");
        _server.Files["/hub/setup.cmd"] = installer;
        _server.Files["/hub/update.json"] = TestServer.Json(TestServer.Release("1.1.0", installer, url: "setup.cmd"));
        var http = new HttpClient(_server);
        var service = new HubUpdateService(http, new Downloader(http), _options, _paths, "1.0", NullLogger<HubUpdateService>.Instance);
        await service.CheckNowAsync();

        // Built once staged: the banner's change notifications go through WPF's dispatcher.
        var banner = new HubUpdateViewModel(service, new LocalizationService(_options));
        Assert.True(banner is { IsReady: true, CanRestart: true, IsChecking: false });
        Assert.Equal(Strings.HubUpdate_Available("1.1.0"), banner.StatusText);
    }

    [Fact]
    public void Update_notifier_counts_and_lists_pending_products_after_each_scan()
    {
        var notifier = new UpdateNotifier(new LocalizationService(_options));
        var scans = 0;
        notifier.Scanned += (_, _) => scans++;

        notifier.Update(["A", "B"]);
        Assert.True(notifier.HasPending);
        Assert.Equal((2, "A, B"), (notifier.PendingCount, string.Join(", ", notifier.PendingProducts)));
        Assert.Contains("A, B", notifier.TooltipText);
        notifier.Update([]);
        Assert.False(notifier.HasPending);
        Assert.Equal(Strings.Tray_Tooltip, notifier.TooltipText);
        Assert.Equal(2, scans);
    }

    private ProductItemViewModel Card(string channel) => new(
        new CatalogEntry(new Product("p", "P", null), new ProductManifest(
            [TestServer.Release("1.0", Package), TestServer.Release("1.1", Package), TestServer.Release("2.0", Package, beta: true)], null)),
        channel, _installs, new GameLauncher(), _confirmations, _ => { });

    private static InstalledState Installed(string version, bool damaged = false) =>
        new(version, "/opt/p", new RegistryEntry(false, "Key"), null, "/opt/p/game.exe", damaged, []);

    /// <summary>Answers no to every confirmation and records what was asked.</summary>
    private sealed class Confirmations : IConfirmationService
    {
        public List<string> Asked { get; } = [];

        public Task<bool> ConfirmUninstallAsync(string productName) => No($"Uninstall {productName}");
        public Task<bool> ConfirmDuplicateRemovalAsync(string productName, string description) => No($"Duplicate {productName}");
        public Task<bool> ConfirmRepairAsync(string productName, string version) => No($"Repair {productName} {version}");
        public Task<bool> ConfirmRegistryRemovalAsync(string productName, string registryKey) => No($"Registry {productName}");
        public Task<bool> ConfirmVersionChangeAsync(string productName, string targetVersion, string installedVersion) =>
            No($"VersionChange {productName} {targetVersion} {installedVersion}");

        private Task<bool> No(string question)
        {
            Asked.Add(question);
            return Task.FromResult(false);
        }
    }
}
