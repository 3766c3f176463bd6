/*
 * Serves the local bridge model's TORRALIX4 compatibility flag at
 * local/hx_torralix4_compatibility_mode. The submitted text is parsed as a boolean before it is
 * written, and the reply always carries the flag's current value.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local;

[ Get( "local/hx_torralix4_compatibility_mode" ) ]
[ Post( "local/hx_torralix4_compatibility_mode" ) ]
[ DisplayName( "Local HX TORRALIX4 Compatibility Mode" ) ]
[ Description( "Get or set the local HX TORRALIX4 compatibility mode. Will always return the current local HX TORRALIX4 compatibility mode value." ) ]
public sealed class LocalHXCompatibilityMode( BridgeSettings subject )
  : BaseEndpoint< BridgeModel >( subject.LocalModel , x => nameof( x.TORRALIX4CompatibilityMode ) )
{
  [ DisplayName( "HX TORRALIX4 Compatibility Mode" ) ]
  [ Parameter( "value" , isOptional: false , exampleValue: "false" , description: "A boolean to enable or disable TORRALIX4 compatibility mode." ) ]
  [ Description( "When provided on a POST request, the local HX TORRALIX4 compatibility mode will be set." ) ]
  public string? TORRALIX4CompatibilityMode { get; set; }

  protected override void Invoke( ServiceResponse serviceResponse )
  {
    // Both checks must pass before the model is touched. A null value fails both, since TryParse
    // returns false for null.
    bool canSet = !string.IsNullOrEmpty( TORRALIX4CompatibilityMode );
    // bool.TryParse accepts only true or false, in any letter case. So "True" sets the flag, while
    // "1" or "yes" leaves it unchanged.
    bool parsed = bool.TryParse( TORRALIX4CompatibilityMode , out var mode );
    if ( canSet && parsed )
    {
      Subject.TORRALIX4CompatibilityMode = mode;
      serviceResponse.SetContent( Subject.TORRALIX4CompatibilityMode );
    } else
    {
      // The quoted text is echoed in the error, so an absent value shows as ''.
      serviceResponse.SetContentAndError( Subject.TORRALIX4CompatibilityMode , $"'{TORRALIX4CompatibilityMode}' is not a valid value." );
    }
  }
}
