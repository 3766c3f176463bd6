/*
 * Gets or sets the TORRALIX4 compatibility flag held on the HostModel inside BridgeSettings. The
 * subject is the HostModel instance read from the settings at construction, so writes go straight
 * to that model rather than through a view model. Invoke accepts only text that Boolean.TryParse
 * understands, and it always echoes the stored flag.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host HX TORRALIX4 Compatibility Mode")]
[Description( "Get or set the host HX TORRALIX4 compatibility mode. Will always return the current host HX TORRALIX4 compatibility mode value." )]
[Get( "host/hx_torralix4_compatibility_mode" )]
[Post( "host/hx_torralix4_compatibility_mode" )]
public sealed class HostHXCompatibilityMode(
    BridgeSettings subject ) : BaseEndpoint<HostModel>( subject.HostModel, x => x.TORRALIX4CompatibilityMode )
{
    [DisplayName("HX TORRALIX4 Compatibility Mode")]
    [Description( "When provided on a POST request, the host HX TORRALIX4 compatibility mode will be set." )]
    [Parameter( "value", false, "false", "A boolean to enable or disable TORRALIX4 compatibility mode." )]
    public String TORRALIX4CompatibilityMode { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( TORRALIX4CompatibilityMode );
        // Boolean.TryParse ignores case and surrounding whitespace, so "True" and " false " pass,
        // while "1" or "yes" fail.
        var validCompatibility = Boolean.TryParse( TORRALIX4CompatibilityMode, out var compatibility );

        // The hasValue test adds nothing to the parse result, because TryParse already fails on
        // null or empty text.
        if ( hasValue && validCompatibility )
        {
            Subject.TORRALIX4CompatibilityMode = compatibility;
            serviceResponse.SetContent( Subject.TORRALIX4CompatibilityMode );
        }
        else
        {
            // Rejected input, or no input at all, returns the unchanged flag with an error that
            // quotes what was sent.
            serviceResponse.SetContentAndError( Subject.TORRALIX4CompatibilityMode, $"'{TORRALIX4CompatibilityMode}' is not a valid value." );
        }
    }
}
