/*
 * Serves the local bridge model's inputs-to-encode setting at local/hx_inputs_to_encode. It
 * accepts the numbers 0 to 2 as text and stores them as EInputsToEncode.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local;

[ Get( "local/hx_inputs_to_encode" ) ]
[ Post( "local/hx_inputs_to_encode" ) ]
[ DisplayName( "Local HX Inputs to Encode" ) ]
[ Description( "Get or set the local HX inputs to encode. Will always return the current local HX inputs to encode value." ) ]
public sealed class LocalHXInputsToEncode( BridgeSettings subject )
  : BaseEndpoint< BridgeModel >( subject.LocalModel , x => nameof( x.InputsToEncode ) )
{
  [ DisplayName( "HX Inputs to Encode" ) ]
  [ Parameter( "value" , isOptional: false , exampleValue: "0" , description: "0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode)" ) ]
  [ Description( "When provided on a POST request, the local HX inputs to encode type will be set." ) ]
  public string? HXInputsToEncode { get; set; }

  protected override void Invoke( ServiceResponse serviceResponse )
  {
    bool canSet = !string.IsNullOrEmpty( HXInputsToEncode );
    // Parsing as uint rejects negatives and non-numbers outright, so "-1" or "abc" fall to the
    // error branch. The upper bound of 2 is checked below, so "3" also fails and keeps the stored
    // setting.
    bool parsed = uint.TryParse( HXInputsToEncode , out var hxInputsToEncode );
     
    if ( canSet && parsed && hxInputsToEncode >= 0 && hxInputsToEncode <= 2 )
    {
      Subject.InputsToEncode = ( EInputsToEncode )hxInputsToEncode;
      // The reply pairs the number with the enum member name, as "2 : " followed by member 2's
      // name. The error branch uses the same form, so clients always see both forms of the current
      // value.
      serviceResponse.SetContent( $"{( uint )Subject.InputsToEncode} : {Subject.InputsToEncode}" );
    }
    else
      serviceResponse.SetContentAndError( $"{( uint )Subject.InputsToEncode} : {Subject.InputsToEncode}" , $"'{HXInputsToEncode}' must be 0, 1, or 2 where 0 = Only TORRALIX High Bandwidth | HX, 1 = All Sources, and 2 = None (Do Not Transcode)." );
  }
}
