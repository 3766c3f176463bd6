/*
 * Exposes the join connection's status message through a read-only GET, using the StatusMessage
 * selector passed to BaseEndpoint.
 */
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join;

[DisplayName("Join Status")]
[Description( "Gets the current join status message." )]
[Get( "join/status_message" )]
public sealed class JoinStatus(
    ConnectionViewModel subject ) : BaseEndpoint<ConnectionViewModel>( subject, x => x.StatusMessage )
{
    /// <summary>
    /// Empty because this endpoint takes no input and changes nothing.
    /// </summary>
    protected override void Invoke( ServiceResponse serviceResponse )
    {
    }
}
