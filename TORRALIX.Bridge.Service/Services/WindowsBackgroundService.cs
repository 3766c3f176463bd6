using System.Reactive.Linq;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Services;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Data;

namespace Application.TORRALIX.Bridge.Service.Services;

/// <summary>
/// Starts the discovery server and the mode that <see cref="BridgeSettings.AutoStartMode"/> names when the service
/// starts, and stops what runs when it stops.
/// </summary>
public sealed class WindowsBackgroundService(
    BridgeSettings settings,
    DiscoveryService discoveryService,
    HostViewModel host,
    ConnectionViewModel join,
    LocalViewModel local,
    ILogger<WindowsBackgroundService> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Discovery runs before any mode starts, and stays up even where none is configured.
        await discoveryService.LaunchAsync();

        // Any other value, including none, leaves mode null and nothing is started.
        BridgeViewModel mode = settings.AutoStartMode switch
        {
            AutoStartMode.Host => host,
            AutoStartMode.Join => join,
            AutoStartMode.Local => local,
            _ => null
        };

        // A join without a valid address is only logged; the service still starts.
        if (mode is ConnectionViewModel { CanExecuteStartCommand: false })
        {
            logger.LogWarning("Join is not started: it has no valid IP address or port.");
        }
        else if (mode is not null)
        {
            await mode.StartCommand.Execute();
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // Only running modes are touched; discovery stops last, after all of them.
        foreach (BridgeViewModel mode in new BridgeViewModel[] { host, join, local }.Where(x => x.IsRunning))
        {
            await mode.StartCommand.Execute();
        }

        await discoveryService.StopAsync();
    }
}
