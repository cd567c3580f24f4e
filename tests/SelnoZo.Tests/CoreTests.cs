using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using SelnoZo.Core;
using SelnoZo.Core.Catalog;
using SelnoZo.Core.Download;
using SelnoZo.Core.Install;
using SelnoZo.Core.Launch;
using SelnoZo.Core.Settings;
using SelnoZo.Core.Update;
using SelnoZo.Core.Versioning;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelnoZo.Tests;

public class CoreTests
{
    private const string Catalog = """
        {"entries":[{"product":{"id":"a","name":"A","iconUrl":"icons/a.png"},
          "manifest":{"releases":[{"version":"1.0","date":"2026-01-02","size":1,"sha256":"00","url":"packages/a.cmd"}]}}]}
        """;

    private readonly TestServer _server = new();
    private readonly HubPaths _paths = TestServer.NewPaths();

    [Fact]
    public async Task Catalog_resolves_relative_urls_and_falls_back_to_the_cache_when_offline()
    {
        _server.Files["/catalog.json"] = Encoding.UTF8.GetBytes(Catalog);
        var service = new CatalogService(new HttpClient(_server), TestServer.Options(), _paths);

        var online = await service.GetCatalogAsync();
        Assert.False(online.IsStale);
        Assert.Equal("http://hub.test/icons/a.png", online.Entries[0].Product.IconUrl);
        Assert.Equal("http://hub.test/packages/a.cmd", online.Entries[0].Manifest!.Releases[0].Url);

        _server.Offline = true;
        var offline = await service.GetCatalogAsync();
        Assert.True(offline.IsStale);
        Assert.Equal("http://hub.test/packages/a.cmd", offline.Entries[0].Manifest!.Releases[0].Url);
    }

    [Fact]
    public async Task Catalog_without_cache_lets_the_network_error_through()
    {
        _server.Offline = true;
        var service = new CatalogService(new HttpClient(_server), TestServer.Options(), _paths);
        await Assert.ThrowsAsync<HttpRequestException>(() => service.GetCatalogAsync());
    }

    [Fact]
    public async Task Saved_settings_are_read_back_through_configuration_without_losing_concurrent_writes()
    {
        var store = new SettingsStore(_paths);
        await Task.WhenAll(
            store.SetAsync("Channel", "beta"),
            store.SetAsync("SilentInstall", true),
            store.SetAsync("UpdateCheckInterval", "00:30:00"));

        var options = new HubOptions();
        new ConfigurationBuilder().AddJsonFile(_paths.SettingsFile).Build().Bind(options);
        Assert.Equal("beta", options.Channel);
        Assert.True(options.SilentInstall);
        Assert.Equal(TimeSpan.FromMinutes(30), options.UpdateCheckInterval);
    }

    [Fact]
    public async Task Download_resumes_a_partial_file_with_a_range_request_and_reports_progress()
    {
        var data = Enumerable.Range(0, 200_000).Select(i => (byte)i).ToArray();
        _server.Files["/p.bin"] = data;
        var file = Path.Combine(_paths.Downloads, "p.bin");
        Directory.CreateDirectory(_paths.Downloads);
        await File.WriteAllBytesAsync(file, data[..50_000]);
        var reports = new List<DownloadProgress>();

        await new Downloader(new HttpClient(_server)).DownloadAsync(
            new Uri("http://hub.test/p.bin"), file, new SyncProgress(reports.Add), CancellationToken.None);

        Assert.Equal([50_000L], _server.RangeStarts);
        Assert.Equal(data, await File.ReadAllBytesAsync(file));
        Assert.Equal((200_000L, 200_000L), (reports[^1].BytesReceived, reports[^1].TotalBytes));
    }

    [Fact]
    public async Task Integrity_check_needs_both_the_size_and_the_hash()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        await File.WriteAllTextAsync(file, "abc");
        const string sha = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";

        Assert.True(await IntegrityCheck.VerifyAsync(file, 3, sha.ToLowerInvariant()));
        Assert.False(await IntegrityCheck.VerifyAsync(file, 4, sha));
        Assert.False(await IntegrityCheck.VerifyAsync(file, 3, sha.Replace('B', 'C')));
    }

    [Fact]
    public void Versions_compare_numerically_and_shorten_for_display()
    {
        Assert.True(ProductVersion.Compare("1.10", "1.9") > 0);
        Assert.Equal(0, ProductVersion.Compare("2.0", "2.0.0.0"));
        Assert.True(ProductVersion.IsNewer("1.0.1", "1.0.0.0"));
        Assert.Equal("1.2", ProductVersion.Shorten("1.2.0.0"));
        Assert.Equal("1.0", ProductVersion.Shorten("1.0.0"));
        Assert.Equal("1.2.3", ProductVersion.Shorten("1.2.3.0"));
    }

    [Fact]
    public async Task Hub_update_stages_a_newer_verified_installer_and_restart_waits_for_product_jobs()
    {
        var installer = Encoding.UTF8.GetBytes("setup");
        _server.Files["/hub/setup.cmd"] = installer;
        _server.Files["/hub/update.json"] = TestServer.Json(TestServer.Release("1.1.0", installer, url: "setup.cmd"));
        var service = NewHubUpdates();

        await service.CheckNowAsync();

        Assert.Equal(HubUpdateState.Staged, service.State);
        Assert.Equal("1.1.0", service.AvailableVersion);
        Assert.True(File.Exists(Path.Combine(_paths.StagedUpdate, "setup.cmd")));
        Assert.Equal("1.1.0", await service.CheckForNoticeAsync(TimeSpan.FromSeconds(5)));
        service.ProductJobsActive = true;
        Assert.False(service.CanRestart);
        Assert.False(service.TryApplyOnExit());
        service.ProductJobsActive = false;
        Assert.True(service.CanRestart);
    }

    [Fact]
    public async Task Hub_update_whose_download_fails_shows_failed_only_when_asked()
    {
        _server.Files["/hub/update.json"] = TestServer.Json(TestServer.Release("1.1.0", [1, 2], url: "missing.cmd"));
        var service = NewHubUpdates();

        await service.CheckScheduledAsync();
        Assert.Equal(HubUpdateState.UpToDate, service.State);
        await service.CheckNowAsync();
        Assert.Equal(HubUpdateState.Failed, service.State);
    }

    [Fact]
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public async Task Launcher_keeps_a_product_running_until_its_process_exits()
    {
        var script = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sh");
        await File.WriteAllTextAsync(script, "#!/bin/sh\nsleep 0.5\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var launcher = new GameLauncher();
        var stopped = new TaskCompletionSource();
        launcher.RunningChanged += (_, id) =>
        {
            if (id == "p" && launcher.Running.Count == 0)
                stopped.TrySetResult();
        };

        launcher.Launch("p", script);

        Assert.Contains("p", launcher.Running);
        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Empty(launcher.Running);
    }

    private HubUpdateService NewHubUpdates()
    {
        var http = new HttpClient(_server);
        return new HubUpdateService(http, new Downloader(http), TestServer.Options(), _paths, "1.0.0.0", NullLogger<HubUpdateService>.Instance);
    }

    /// <summary>Reports inline, so the last report is in before the download returns.</summary>
    private sealed class SyncProgress(Action<DownloadProgress> report) : IProgress<DownloadProgress>
    {
        public void Report(DownloadProgress value) => report(value);
    }
}
