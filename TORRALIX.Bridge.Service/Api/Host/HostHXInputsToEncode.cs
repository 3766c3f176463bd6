/*
 * Gets or sets which inputs the host HX encoder transcodes, stored as an EInputsToEncode on the
 * BridgeSettings HostModel. Posted text is parsed as an unsigned number, accepted only from 0 to
 * 2, and cast to the enum. The reply pairs the numeric value with the enum name, whether or not
 * the input was accepted.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host HX Inputs to Encode")]
[Description( "Get or set the host HX inputs to encode. Will always return the current host HX inputs to encode value." )]
[Get( "host/hx_inputs_to_encode" )]
[Post( "host/hx_inputs_to_encode" )]
public sealed class HostHXInputsToEncode(
    BridgeSettings subject ) : BaseEndpoint<HostModel>( subject.HostModel, x => x.InputsToEncode )
{
    [DisplayName("HX Inputs to Encode")]
    [Description( "When provided on a POST request, the host HX inputs to encode type will be set." )]
    [Parameter( "value", false, "0", "0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode)" )]
    public String HXInputsToEncode { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( HXInputsToEncode );
        // Unsigned parsing rejects "-1" outright, so only the upper bound of 2 below actually
        // narrows the range.
        var validNumber = UInt32.TryParse( HXInputsToEncode, out var inputsToEncode );

        if ( hasValue && validNumber && inputsToEncode >= 0 && inputsToEncode <= 2 )
        {
            // The cast itself is unchecked; the 0–2 test above is what limits the stored value to
            // the three choices listed in the parameter text.
            Subject.InputsToEncode = (EInputsToEncode) inputsToEncode;
            // Formats as number and name; a stored value of 1 gives "1 : " followed by that enum
            // member's name.
            serviceResponse.SetContent( $"{(UInt32) Subject.InputsToEncode} : {Subject.InputsToEncode}" );
        }
        else
        {
            // Reports the unchanged current setting in the same number-and-name form, along with
            // the allowed values.
            serviceResponse.SetContentAndError( $"{(UInt32) Subject.InputsToEncode} : {Subject.InputsToEncode}",
                                                $"'{HXInputsToEncode}' must be 0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode)." );
        }
    }
}
