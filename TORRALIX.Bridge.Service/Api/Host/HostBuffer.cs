/*
 * Reads or sets the host buffer length through one GET/POST endpoint. Invoke parses the posted
 * text as an unsigned integer and writes it to the HostViewModel only when it lies between 0 and
 * 3000. Either way the reply carries the view model's current length, and an error is added when
 * the input is rejected.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Buffer")]
[Description( "Get or set the host buffer value. Will always return the current host buffer value." )]
[Get( "host/buffer" )]
[Post( "host/buffer" )]
public sealed class HostBuffer(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.BufferLength )
{
    [DisplayName("Buffer Length")]
    [Description( "Buffer length value in the range of 0-3000. When provided on a POST request, the host buffer length value will be set." )]
    [Parameter( "value", true, "0", "A buffer length value from 0-3000." )]
    public String BufferLength { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( BufferLength );
        // TryParse into an unsigned type fails on negatives and non-digits, so "-5" or "abc" fail
        // here, while "3500" parses but fails the upper bound below.
        var validNumber = UInt32.TryParse( BufferLength, out var bufferLength );

        if ( hasValue && validNumber && bufferLength >= 0 && bufferLength <= 3000 )
        {
            Subject.BufferLength = bufferLength;
            serviceResponse.SetContent( Subject.BufferLength );
        }
        else
        {
            // A plain GET with no value also lands here and returns the unchanged length together
            // with the error text.
            serviceResponse.SetContentAndError( Subject.BufferLength, $"'{BufferLength}' must be in the rage of 0-3000" );
        }
    }
}
