/*
 * Serves the local bridge model's quality value at local/hx_quality. A submitted number is written
 * only if it lies between 10 and 400, and the reply always carries the stored quality.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Models;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local;

[ Get( "local/hx_quality" ) ]
[ Post( "local/hx_quality" ) ]
[ DisplayName( "Local HX Quality" ) ]
[ Description( "Get or set the local HX quality setting. Will always return the current local HX quality setting value." ) ]
public sealed class LocalHXQuality( BridgeSettings subject )
  : BaseEndpoint< BridgeModel >( subject.LocalModel , x => nameof( x.Quality ) )
{
  [ DisplayName( "HX Quality" ) ]
  [ Parameter( "value" , isOptional: false , exampleValue: "100" , description: "A value between 10 and 400 with 10 being the lowest quality." ) ]
  [ Description( "When provided on a POST request, the local HX quality setting will be set." ) ]
  public string? HXQuality { get; set; }

  protected override void Invoke( ServiceResponse serviceResponse )
  {
    bool canSet = !string.IsNullOrEmpty( HXQuality );
    bool parsed = uint.TryParse( HXQuality , out var hxQuality );
    // Both ends are inclusive: "10" and "400" are stored. "5" or "401" keep the old value and
    // return the range error, and "abc" fails parsing the same way.
    if ( canSet && parsed && hxQuality >= 10 && hxQuality <= 400 )
    {
      Subject.Quality = hxQuality;
      serviceResponse.SetContent( Subject.Quality );
    }
    else
      serviceResponse.SetContentAndError( Subject.Quality , $"'{HXQuality}' must be in the range of 10-400." );
  }
}
