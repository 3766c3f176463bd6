using System.Net;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Common;

using Microsoft.Extensions.Logging;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.ViewModels;

/// <summary>Runs the bridge as a join of the host at <see cref="IPAddressString"/>, on the settings' <see cref="BridgeSettings.JoinModel"/>.</summary>
public class ConnectionViewModel : HostViewModel
{
    [Reactive]
    public string IPAddressString { get; set; }

    /// <summary>False while the join has no valid IP address or port.</summary>
    [Reactive]
    public bool CanExecuteStartCommand { get; set; }

    public override RuntimeMode Mode => RuntimeMode.Join;

    public ConnectionViewModel(BridgeSettings settings, ILogger<ConnectionViewModel> logger)
        : base(settings.JoinModel, logger)
    {
        this.WhenAnyValue(x => x.IPAddressString, x => x.PortString, (address, port) => IPAddress.TryParse(address, out _) && ushort.TryParse(port, out var number) && number >= 1)
            .Subscribe(x => CanExecuteStartCommand = x)
            .AddToDisposables(this);
    }
}
