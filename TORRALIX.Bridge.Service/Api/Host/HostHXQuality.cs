/*
 * Gets or sets the HX quality value on the BridgeSettings HostModel. Posted text is parsed as an
 * unsigned integer and stored only if it lies between 10 and 400 inclusive. Otherwise the current
 * quality comes back with an error, so a GET or bad POST leaves it unchanged.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host HX Quality")]
[Description( "Get or set the host HX quality setting. Will always return the current host HX quality setting value." )]
[Get( "host/hx_quality" )]
[Post( "host/hx_quality" )]
public sealed class HostHXQuality(
    BridgeSettings subject ) : BaseEndpoint<HostModel>( subject.HostModel, x => x.Quality )
{
    [DisplayName("HX Quality")]
    [Description( "When provided on a POST request, the host HX quality setting will be set." )]
    [Parameter( "value", false, "100", "A value between 10 and 400 with 10 being the lowest quality." )]
    public String HXQuality { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( HXQuality );
        var validNumber = UInt32.TryParse( HXQuality, out var quality );

        // Both ends are inclusive: "10" and "400" are stored, while "9" and "401" are rejected.
        if ( hasValue && validNumber && quality >= 10 && quality <= 400 )
        {
            Subject.Quality = quality;
            serviceResponse.SetContent( Subject.Quality );
        }
        else
        {
            // An empty value, as on a plain GET, also takes this path.
            serviceResponse.SetContentAndError( Subject.Quality, $"'{HXQuality}' must be in the range of 10-400." );
        }
    }
}
