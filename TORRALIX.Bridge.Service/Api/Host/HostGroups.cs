/*
 * GET/POST endpoint for the comma-separated group names the host shares. Any non-empty posted
 * string is stored on the HostViewModel exactly as given. The text is neither split nor checked
 * here, and the current value is always echoed back.
 */
using System;
using System.ComponentModel;

using Application.TORRALIX.Bridge.Common.ViewModels;

using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Application.TORRALIX.Bridge.Service.Api.Host;

[DisplayName("Host Groups")]
[Description( "Get or set the host groups to share. Will always return the current host groups." )]
[Get( "host/groups" )]
[Post( "host/groups" )]
public sealed class HostGroups(
    HostViewModel subject ) : BaseEndpoint<HostViewModel>( subject, x => x.GroupNames )
{
    [DisplayName("Groups")]
    [Description( "When provided on a POST request, the host groups will be set." )]
    [Parameter( "value", false, "public,test group", "A comma delineated list of group names." )]
    public String GroupNames { get; set; }

    protected override void Invoke( ServiceResponse serviceResponse )
    {
        // This is the only check; "public,,x" or names with spaces are stored as they are.
        if ( !String.IsNullOrEmpty( GroupNames ) )
        {
            Subject.GroupNames = GroupNames;
            serviceResponse.SetContent( Subject.GroupNames );
        }
        else
        {
            // An empty or missing value, including a plain GET, returns the current groups with an
            // error.
            serviceResponse.SetContentAndError( Subject.GroupNames, "Groups cannot be null or empty." );
        }
    }
}
