/*
 * Serves the local bridge model's output encoder choice at local/hx_output_encoder. It takes a
 * number from 0 to 3 as text, stores it as EOutputEncoderType and replies with the choice now in
 * effect.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local;

[ Get( "local/hx_output_encoder" ) ]
[ Post( "local/hx_output_encoder" ) ]
[ DisplayName( "Local HX Output Encoder" ) ]
[ Description( "Get or set the local HX output encoder. Will always return the current local HX output encoder value." ) ]
public sealed class LocalHXOutputEncoder( BridgeSettings subject )
  : BaseEndpoint< BridgeModel >( subject.LocalModel , x => nameof( x.OutputEncoder ) )
{
  [ DisplayName( "HX Output Encoder" ) ]
  [ Parameter( "value" , isOptional: false , exampleValue: "0" , description: "0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ)" ) ]
  [ Description( "When provided on a POST request, the local HX output encoder type will be set." ) ]
  public string? HXOutputEncoder { get; set; }

  protected override void Invoke( ServiceResponse serviceResponse )
  {
    bool canSet = !string.IsNullOrEmpty( HXOutputEncoder );
    // uint parsing rejects signs and non-digits. The range check then turns away 4 and above, so
    // "3" is stored, while "4" only returns the current encoder with an error.
    bool parsed = uint.TryParse( HXOutputEncoder , out var hxOutputEncoder );
    
    if ( canSet && parsed && hxOutputEncoder >= 0 && hxOutputEncoder <= 3 )
    {
      Subject.OutputEncoder = ( EOutputEncoderType )hxOutputEncoder;
      // Replies as "number : name", the same form the error branch sends, so either path shows the
      // encoder in effect after the call.
      serviceResponse.SetContent( $"{( uint )Subject.OutputEncoder} : {Subject.OutputEncoder}" );
    }
    else
      serviceResponse.SetContentAndError( $"{( uint )Subject.OutputEncoder} : {Subject.OutputEncoder}" , $"'{HXOutputEncoder}' must be 0, 1, 2, or 3 where 0 = h.264, 1 = HEVC (h.265), 2 = HEVC 10-bit(h.265), 3 = TORRALIX High Bandwidth (SpeedHQ)." );
  }
}
