/*
 * GET/POST endpoint for the host bridge name. Any non-empty posted string is stored on the
 * HostViewModel as given, with no length or character check, and the reply always carries the
 * current name.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Bridge Name")]
[Description( "Get or set the host bridge name. Will always return the current host bridge name." )]
[Get( "host/bridge_name" )]
[Post( "host/bridge_name" )]
public sealed class HostName(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.BridgeName )
{
    [DisplayName("Bridge Name")]
    [Description( "When provided on a POST request, the host bridge name will be set." )]
    [Parameter( "value", false, "My Bridge Host", "Any string value." )]
    public String BridgeName { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // Whitespace-only names pass this test, because only null and empty strings are refused.
        if ( !String.IsNullOrEmpty( BridgeName ) )
        {
            Subject.BridgeName = BridgeName;
            serviceResponse.SetContent( Subject.BridgeName );
        }
        else
        {
            // A plain GET has no value, so it also returns the current name along with this error.
            serviceResponse.SetContentAndError( Subject.BridgeName, "Bridge Name cannot be null or empty." );
        }
    }
}
