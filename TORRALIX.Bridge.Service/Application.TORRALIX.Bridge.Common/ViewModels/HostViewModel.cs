using System.Reactive.Linq;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Application.TORRALIX.Common;

using Microsoft.Extensions.Logging;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.ViewModels;

/// <summary>Runs the bridge as a host on the settings' <see cref="BridgeSettings.HostModel"/>.</summary>
public class HostViewModel : BridgeViewModel
{
    /// <summary>The model's port as text.</summary>
    [Reactive]
    public string PortString { get; set; }
    [Reactive]
    public uint BufferLength { get; set; }
    [Reactive]
    public EReflectionMode ReflectionMode { get; set; }
    [Reactive]
    public string EncryptionKey { get; set; }

    public override RuntimeMode Mode => RuntimeMode.Host;

    public HostViewModel(BridgeSettings settings, ILogger<HostViewModel> logger)
        : this(settings.HostModel, logger)
    {
    }

    protected HostViewModel(HostModel model, ILogger logger)
        : base(model, logger)
    {
        model.WhenAnyValue(x => x.Port).Subscribe(x => PortString = x.ToString()).AddToDisposables(this);
        this.WhenAnyValue(x => x.PortString).Where(x => ushort.TryParse(x, out _)).Subscribe(x => model.Port = ushort.Parse(x)).AddToDisposables(this);
    }
}
