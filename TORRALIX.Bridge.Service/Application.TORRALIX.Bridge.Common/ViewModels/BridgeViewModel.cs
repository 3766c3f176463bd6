using System.Reactive;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Common;
using Application.TORRALIX.Common.Attributes;

using Microsoft.Extensions.Logging;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.ViewModels;

/// <summary>
/// Runs the TORRALIX Bridge in one mode: shows and changes that mode's model (kept in sync both ways), writes the
/// bridge's config files from it and runs the bridge on them, and shows what the running bridge reports.
/// </summary>
public abstract class BridgeViewModel : ReactiveObjectBase
{
    public const string BRIDGE_PROCESS_NAME = "TORRALIX Bridge";

    private readonly ILogger m_logger;
    private readonly ProcessHost m_bridge;
    private string m_lastStatus;

    [Reactive]
    public string BridgeName { get; set; }
    [Reactive]
    public string GroupNames { get; set; }

    [Reactive]
    public bool IsRunning { get; set; }
    [Reactive]
    public bool IsShuttingDown { get; set; }
    [Reactive]
    public string StatusMessage { get; set; }
    [Reactive]
    public string BandwidthMessage { get; set; }
    [Reactive]
    public bool GPULimitsReached { get; set; }

    /// <summary>Starts the bridge when it is stopped, stops it when it runs.</summary>
    [Handler(nameof(ToggleAsync))]
    public ReactiveCommand<Unit, Unit> StartCommand { get; set; }

    /// <summary>The mode this view model runs the bridge in.</summary>
    public abstract RuntimeMode Mode { get; }

    protected BridgeModel Model { get; }

    protected BridgeViewModel(BridgeModel model, ILogger logger)
    {
        Model = model;
        m_logger = logger;
        m_bridge = new ProcessHost(BRIDGE_PROCESS_NAME, logger);
        m_bridge.AddToDisposables(this);

        // Copy first so the view model starts from the model's values, then keep both in step.
        model.ReactiveCopy(this);
        model.ReactiveBindTwoWay(this).AddToDisposables(this);

        m_bridge.Output.Subscribe(OnBridgeLine).AddToDisposables(this);
        // Stopping still counts as running, so toggling during a stop calls StopAsync again.
        m_bridge.WhenAnyValue(x => x.ProcessState).Subscribe(x =>
        {
            IsRunning = x != EProcessState.Stopped;
            IsShuttingDown = x == EProcessState.Stopping;
            UpdateStatusMessage();
        }).AddToDisposables(this);
    }

    protected async Task<Unit> ToggleAsync()
    {
        if (IsRunning)
        {
            await m_bridge.StopAsync();
            return Unit.Default;
        }

        // Cleared so a new run doesn't show the last run's status, bandwidth or GPU limit.
        m_lastStatus = null;
        BandwidthMessage = null;
        GPULimitsReached = false;
        await m_bridge.LaunchAsync(WriteConfigFiles().ToArray());
        return Unit.Default;
    }

    /// <summary>
    /// Writes bridge.json (the model's launch settings and groups) and dest_config.json (the groups sources are sent to,
    /// and the model's HX settings), and returns the paths of the files written.
    /// </summary>
    protected virtual IEnumerable<string> WriteConfigFiles()
    {
        var bridgeConfig = new BridgeConfig();
        Model.CopyTo(bridgeConfig.LaunchConfig);
        bridgeConfig.LaunchConfig.Host = Mode == RuntimeMode.Host ? true : null;
        bridgeConfig.LaunchConfig.Join = Mode == RuntimeMode.Join ? true : null;
        bridgeConfig.TORRALIXRoot.Groups.Receive = bridgeConfig.LaunchConfig.GroupNames;
        // Local sends to SendGroupNames; host and join send to the groups they read. With
        // GroupNames "public" and SendGroupNames "studio", Local sends to "studio", Host to
        // "public".
        bridgeConfig.TORRALIXRoot.Groups.Send = Mode == RuntimeMode.Local ? bridgeConfig.LaunchConfig.SendGroupNames : bridgeConfig.LaunchConfig.GroupNames;

        var destinationSettings = new DestinationSettings();
        Model.CopyTo(destinationSettings.ProxyHXRoot);
        // dest_config.json gets the same send groups as bridge.json.
        destinationSettings.TORRALIXRoot.Groups.Send = bridgeConfig.TORRALIXRoot.Groups.Send;

        return [Write(bridgeConfig), Write(destinationSettings)];
    }

    protected string Write(ApplicationSettings settings)
    {
        // Only the wrapper's creation and disposal matter here; the path is rebuilt from the
        // settings' own file name.
        using (new SettingsWrapper(m_logger, settings))
        {
        }

        return Path.Combine(ApplicationSettingsService._FULL_PATH, settings.GetSettingsFileName());
    }

    /// <summary>The bridge reports <c>status: …</c>, <c>bandwidth: …</c> and <c>gpu_limit: …</c> lines.</summary>
    private void OnBridgeLine(string line)
    {
        // Split at the first colon: "status: linked: 2" gives kind "status", text "linked: 2".
        // Lines without a kind are ignored.
        var (kind, text) = line.IndexOf(':') is var colon and > 0 ? (line[..colon].Trim(), line[(colon + 1)..].Trim()) : (string.Empty, line);
        switch (kind)
        {
            case "status":
                m_lastStatus = text;
                UpdateStatusMessage();
                break;
            case "bandwidth":
                BandwidthMessage = text;
                break;
            // Stays set until the next launch clears it.
            case "gpu_limit":
                GPULimitsReached = true;
                break;
        }
    }

    private void UpdateStatusMessage()
    {
        // Any state but Running and Stopping reads as stopped; e.g. "Host running: linked".
        StatusMessage = m_bridge.ProcessState switch
        {
            EProcessState.Running => m_lastStatus is null ? $"{Mode} running." : $"{Mode} running: {m_lastStatus}",
            EProcessState.Stopping => $"{Mode} stopping.",
            _ => $"{Mode} stopped."
        };
    }
}
