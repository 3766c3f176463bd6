/*
 * Gets or sets the join connection's port on the ConnectionViewModel, with the same rules as the
 * host port endpoint. Posted text must parse as a 16-bit unsigned number of at least 1. The
 * original string is stored, and the current port string is always returned.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Join;

[DisplayName("Join Port")]
[Description( "Get or set the join port value. Will always return the current join port value." )]
[Get( "join/port" )]
[Post( "join/port" )]
public sealed class JoinPort(
    ConnectionViewModel subject ) : BaseEndpoint<ConnectionViewModel>( subject, x => x.PortString )
{
    [DisplayName("Port Number")]
    [Description( "Port number in the range of 1-65535. When provided on a POST request, the join port value will be set." )]
    [Parameter( "value", false, "5990", "Port number in the range of 1-65535." )]
    public String Port { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( Port );
        // The UInt16 parse caps input at 65535 and rejects negatives, so "65536" and "-1" fail
        // here.
        var validNumber = UInt16.TryParse( Port, out var portNumber );

        // "0" passes the parse but fails this lower bound.
        if ( hasValue && validNumber && portNumber >= 1 )
        {
            // The posted text goes in unchanged because PortString is itself a string.
            Subject.PortString = Port;
            serviceResponse.SetContent( Subject.PortString );
        }
        else
        {
            serviceResponse.SetContentAndError( Subject.PortString, $"'{Port}' must be in the range of 1-65535." );
        }
    }
}
