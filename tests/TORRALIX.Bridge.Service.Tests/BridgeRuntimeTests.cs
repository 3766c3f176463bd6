/*
 * Drives the bridge view models in-process against the real bridge program and checks what they
 * leave behind: processes named BridgeViewModel.BRIDGE_PROCESS_NAME, JSON config files under
 * ApplicationSettingsService._FULL_PATH, and the pipes this process holds in /proc. Until is the
 * polling helper that EndpointRuleTests and ServiceTests also use. Executing StartCommand toggles
 * the mode: the first execution starts it and the next stops it, so every start here is paired
 * with a stop.
 */
using System.Diagnostics;
using System.Reactive.Linq;
using System.Text.Json.Nodes;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Services;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Services;
using Application.TORRALIX.Common;
using Microsoft.Extensions.Logging.Abstractions;

namespace TORRALIX.Bridge.Service.Tests;

public class BridgeRuntimeTests
{
    /// <summary>
    /// Polls the condition up to 100 times, 100 ms apart, so about ten seconds at most. It then
    /// asserts the condition once more, so a timeout fails with what as its message.
    /// </summary>
    internal static async Task Until(Func<bool> condition, string what)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition(), what);
    }

    private static JsonNode ReadConfig(string fileName) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(ApplicationSettingsService._FULL_PATH, fileName)))!;

    private static int BridgeProcesses() => Process.GetProcessesByName(BridgeViewModel.BRIDGE_PROCESS_NAME).Length;

    /// <summary>
    /// Lists the open file descriptors of a process that are pipes, read from their link targets in
    /// the Linux /proc file system. Descriptors with a null target fail the comparison and are
    /// dropped.
    /// </summary>
    private static IEnumerable<string?> Pipes(int processId) => new DirectoryInfo($"/proc/{processId}/fd").GetFileSystemInfos().Select(x => x.LinkTarget).Where(x => x?.StartsWith("pipe:") == true);

    [Fact]
    public async Task Join_StartsAndStopsTheBridgeOnItsModel()
    {
        var settings = new BridgeSettings();
        settings.JoinModel.BridgeName = "Studio B";
        settings.JoinModel.IPAddressString = "10.0.0.2";
        settings.JoinModel.Port = 6000;
        using var host = new HostViewModel(settings, NullLogger<HostViewModel>.Instance);
        using var join = new ConnectionViewModel(settings, NullLogger<ConnectionViewModel>.Instance);
        using var local = new LocalViewModel(settings, NullLogger<LocalViewModel>.Instance);
        using var runtime = new RuntimeInformationService(host, join, local);
        // The process count and the open pipes taken before the start are the baseline, so bridge
        // processes or pipes left by other code do not affect the checks.
        var before = BridgeProcesses();
        var pipes = Pipes(Environment.ProcessId).ToList();
        Assert.True(join.CanExecuteStartCommand);
        Assert.Equal((false, RuntimeMode.None), (runtime.IsRunning, runtime.RuntimeMode));

        await join.StartCommand.Execute();

        Assert.True(join.IsRunning);
        Assert.Equal((true, RuntimeMode.Join), (runtime.IsRunning, runtime.RuntimeMode));
        var bridge = ReadConfig("bridge.json")["bridge"]!;
        Assert.Equal(("10.0.0.2", 6000, "Studio B", true), ((string)bridge["address"]!, (int)bridge["port"]!, (string)bridge["id"]!, (bool)bridge["join"]!));
        // The status message is filled in after the bridge reports in, so it is polled rather than
        // checked right after the start.
        await Until(() => join.StatusMessage == "Join running: join \"Studio B\" on 10.0.0.2:6000, groups public -> public, codec none", join.StatusMessage);
        Assert.Equal(before + 1, BridgeProcesses());
        // Keeps the pipes this process opened since the start that a bridge process also holds:
        // the ones linking this process to the new bridge.
        var bridgePipes = Pipes(Environment.ProcessId).Except(pipes).Intersect(Process.GetProcessesByName(BridgeViewModel.BRIDGE_PROCESS_NAME).SelectMany(x => Pipes(x.Id))).ToList();

        await join.StartCommand.Execute();

        Assert.Equal((false, false, "Join stopped."), (join.IsRunning, join.IsShuttingDown, join.StatusMessage));
        Assert.Equal((false, RuntimeMode.None), (runtime.IsRunning, runtime.RuntimeMode));
        // Stopping ends the bridge process, so the count is back at the baseline.
        Assert.Equal(before, BridgeProcesses());

        // Run again, the bridge's previous process lets go of its output pipes.
        await join.StartCommand.Execute();
        await join.StartCommand.Execute();
        Assert.Empty(Pipes(Environment.ProcessId).Intersect(bridgePipes));
    }

    [Fact]
    public void Join_CannotStartWithoutAValidAddressAndPort()
    {
        var settings = new BridgeSettings();
        using var join = new ConnectionViewModel(settings, NullLogger<ConnectionViewModel>.Instance);
        // With no address set the command cannot run. After an address is set the default port is
        // enough, and port 0 disables the command again.
        Assert.False(join.CanExecuteStartCommand);

        join.IPAddressString = "10.0.0.2";
        Assert.True(join.CanExecuteStartCommand);

        join.PortString = "0";
        Assert.False(join.CanExecuteStartCommand);
    }

    [Fact]
    public async Task Local_WritesItsGroupsAndCodecAndReportsWhatTheBridgePrints()
    {
        var settings = new BridgeSettings();
        using var local = new LocalViewModel(settings, NullLogger<LocalViewModel>.Instance);
        local.GroupNames = "studio";
        local.SendGroupNames = "public,office";
        // Quality 150 is expected to reach dest_config.json as a bitrate of 1.5 and the bandwidth
        // message as 1.50 Mbps, and this input setting to reach them as codec h264.
        settings.LocalModel.InputsToEncode = EInputsToEncode.TORRALIX_HIGH_BANDWIDTH;
        settings.LocalModel.Quality = 150;
        Assert.Equal("studio", settings.LocalModel.GroupNames);

        await local.StartCommand.Execute();
        try
        {
            Assert.Equal("studio", (string)ReadConfig("src_config.json")["torralix"]!["groups"]!["recv"]!);
            var destination = ReadConfig("dest_config.json");
            Assert.Equal("public,office", (string)destination["torralix"]!["groups"]!["send"]!);
            Assert.Equal(("h264", 1.5), ((string)destination["proxyhx"]!["codec"]!, (double)destination["proxyhx"]!["bitrate"]!));

            await Until(() => local.BandwidthMessage == "1.50 Mbps (h264)", $"bandwidth: {local.BandwidthMessage}");
            await Until(() => local.GPULimitsReached, "GPU limit");
            Assert.StartsWith("Local running: local", local.StatusMessage);
        }
        finally
        {
            // Stopping in finally keeps a failed assertion from leaving the bridge running into
            // the next test.
            await local.StartCommand.Execute();
        }
        Assert.False(local.IsRunning);
    }

    [Fact]
    public void ProxyHXTestService_ListsTheGPUsTheTestProgramReports()
    {
        var service = new ProxyHXTestService(new BridgeSettings(), NullLogger<ProxyHXTestService>.Instance);

        // The list is expected to start with Auto, ahead of the GPU names.
        Assert.Equal("Auto", service.GPUList.First());
    }
}
