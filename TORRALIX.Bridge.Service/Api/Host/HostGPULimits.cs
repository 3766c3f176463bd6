/*
 * Exposes, through a read-only GET, whether the host reports reaching its GPU encoding limits, by
 * way of the GPULimitsReached selector given to BaseEndpoint.
 */
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host GPU Limit")]
[Description( "Gets a boolean to represent if the host has reached its GPU encoding limits or not." )]
[Get( "host/gpu_limit" )]
public sealed class HostGPULimits(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.GPULimitsReached )
{
    /// <summary>
    /// Empty because this endpoint only reads, so there is nothing to parse or set.
    /// </summary>
    protected override void Invoke( ServiceResponse serviceResponse )
    {
    }
}
