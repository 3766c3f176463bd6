using Application.TORRALIX.Common;

using Microsoft.Extensions.Logging;

namespace Application.TORRALIX.Bridge.Common.Services;

/// <summary>Runs the TORRALIX Discovery Server, which stands in this program's folder.</summary>
public sealed class DiscoveryService : ProcessHost
{
    /// <summary>
    /// ProcessHost finds and runs the program by this name, so it must match.
    /// </summary>
    public const string PROCESS_NAME = "TORRALIX Discovery Server";

    public DiscoveryService(ILogger<DiscoveryService> logger)
        : base(PROCESS_NAME, logger)
    {
    }
}
