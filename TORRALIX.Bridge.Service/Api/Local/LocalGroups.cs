/*
 * Serves the local view model's group names at local/groups. A non-empty value is written to the
 * model and echoed back; otherwise the current names are returned together with an error.
 */
using System.ComponentModel;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Local;

[ Get( "local/groups" ) ]
[ Post( "local/groups" ) ]
[ DisplayName( "Local Groups" ) ]
[ Description( "Get or set the local groups to share. Will always return the current local groups." ) ]
public sealed class LocalGroups( LocalViewModel subject )
  : BaseEndpoint< LocalViewModel >( subject , x => nameof( x.GroupNames ) )
{
  [ DisplayName( "Groups" ) ]
  [ Parameter( "value" , isOptional: false , exampleValue: "public,test" , description: "A comma delineated list of group names." ) ]
  [ Description( "When provided on a POST request, the local groups will be set." ) ]
  public string? GroupNames { get; set; }

  protected override void Invoke( ServiceResponse serviceResponse )
  {
    // An empty or absent value never clears the groups, so the stored names stay as they are.
    if ( !string.IsNullOrEmpty( GroupNames ) )
    {
      Subject.GroupNames = GroupNames;
      serviceResponse.SetContent( Subject.GroupNames );
    }
    else
      serviceResponse.SetContentAndError( Subject.GroupNames , "Groups cannot be null or empty." );
  }
}
