/*
 * Exposes the host's bandwidth message through a read-only GET endpoint; the only link to data is
 * the BandwidthMessage selector passed to BaseEndpoint.
 */
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Bandwidth")]
[Description( "Get the current host bandwidth message." )]
[Get( "host/bandwidth_message" )]
public sealed class HostBandwidth(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.BandwidthMessage )
{
    /// <summary>
    /// Left empty because a GET here changes nothing, so there is no input to check or store.
    /// </summary>
    protected override void Invoke( ServiceResponse serviceResponse )
    {
    }
}
