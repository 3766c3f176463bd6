/*
 * Gets or sets the host's source-exposure (reflection) mode on the HostViewModel. Posted text is
 * parsed as an unsigned number, accepted from 0 to 2, and cast to EReflectionMode. Every reply
 * shows the mode currently held as its number and enum name, with an error when the input was
 * missing or out of range.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Reflection Mode")]
[Description( "Get or set the host source-exposure (reflection) mode. Will always return the current host reflection mode value." )]
[Get( "host/reflection_mode" )]
[Post( "host/reflection_mode" )]
public sealed class HostReflectionMode(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.ReflectionMode )
{
    [DisplayName("Reflection Mode")]
    [Description( "When provided on a POST request, the host reflection mode will be set." )]
    [Parameter( "value", false, "0", "0, 1, or 2 where 0 = Send and Receive Sources, 1 = Receive Sources Only, and 2 = Send Sources Only." )]
    public String ReflectionMode { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( ReflectionMode );
        // Parsing into an unsigned type means negatives fail here, which is why the test below has
        // no lower bound.
        var validNumber = UInt32.TryParse( ReflectionMode, out var mode );

        // "2" is the highest accepted value; "3" leaves the mode unchanged.
        if ( hasValue && validNumber && mode <= 2 )
        {
            // The unchecked cast depends on the bound above to keep the stored mode among the
            // three values in the parameter text.
            Subject.ReflectionMode = (EReflectionMode) mode;
            serviceResponse.SetContent( $"{(UInt32) Subject.ReflectionMode} : {Subject.ReflectionMode}" );
        }
        else
        {
            // Echoes the unchanged mode, so a plain GET, which has no value, ends up here too.
            serviceResponse.SetContentAndError( $"{(UInt32) Subject.ReflectionMode} : {Subject.ReflectionMode}", $"'{ReflectionMode}' must be 0, 1, or 2 where 0 = Send and Receive Sources, 1 = Receive Sources Only, and 2 = Send Sources Only." );
        }
    }
}
