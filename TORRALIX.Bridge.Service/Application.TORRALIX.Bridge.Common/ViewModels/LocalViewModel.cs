using Application.TORRALIX.Bridge.Common.Data;

using Microsoft.Extensions.Logging;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.ViewModels;

/// <summary>Runs the bridge locally, re-sending the sources of <see cref="BridgeViewModel.GroupNames"/> into <see cref="SendGroupNames"/>, on the settings' <see cref="BridgeSettings.LocalModel"/>.</summary>
public class LocalViewModel : BridgeViewModel
{
    [Reactive]
    public string SendGroupNames { get; set; }

    public override RuntimeMode Mode => RuntimeMode.Local;

    public LocalViewModel(BridgeSettings settings, ILogger<LocalViewModel> logger)
        : base(settings.LocalModel, logger)
    {
    }

    /// <summary>Also writes src_config.json, the groups the local bridge reads sources from.</summary>
    protected override IEnumerable<string> WriteConfigFiles()
    {
        var sourceSettings = new SourceSettings();
        sourceSettings.TORRALIXRoot.Groups.Receive = GroupNames;

        return [.. base.WriteConfigFiles(), Write(sourceSettings)];
    }
}
