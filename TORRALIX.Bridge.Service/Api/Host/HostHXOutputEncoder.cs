/*
 * Gets or sets the HX output encoder type on the BridgeSettings HostModel. A posted value must
 * parse as an unsigned number from 0 to 3, and it is then cast to EOutputEncoderType. Both success
 * and failure reply with the current encoder as its number and enum name, so a caller always sees
 * the effective setting.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host HX Output Encoder")]
[Description( "Get or set the host HX output encoder. Will always return the current host HX output encoder value." )]
[Get( "host/hx_output_encoder" )]
[Post( "host/hx_output_encoder" )]
public sealed class HostHXOutputEncoder(
    BridgeSettings subject ) : BaseEndpoint<HostModel>( subject.HostModel, x => x.OutputEncoder )
{
    [DisplayName("HX Output Encoder")]
    [Description( "When provided on a POST request, the host HX output encoder type will be set." )]
    [Parameter( "value", false, "0", "0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ)" )]
    public String HXOutputEncoder { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        var hasValue = !String.IsNullOrEmpty( HXOutputEncoder );
        // Unsigned parsing already refuses negatives and non-digits, so "-1" and "h264" fail here
        // before any range test.
        var validNumber = UInt32.TryParse( HXOutputEncoder, out var outputEncoder );

        if ( hasValue && validNumber && outputEncoder >= 0 && outputEncoder <= 3 )
        {
            // The unchecked cast relies on the 0–3 test; "4" never reaches it and leaves the
            // stored encoder as it was.
            Subject.OutputEncoder = (EOutputEncoderType) outputEncoder;
            serviceResponse.SetContent( $"{(UInt32) Subject.OutputEncoder} : {Subject.OutputEncoder}" );
        }
        else
        {
            // Same "number : name" form as the success path, followed by the four accepted values.
            serviceResponse.SetContentAndError( $"{(UInt32) Subject.OutputEncoder} : {Subject.OutputEncoder}",
                                                $"'{HXOutputEncoder}' must be 0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ)." );
        }
    }
}
