/*
 * Builds, by reflection over one endpoint type, the data describing an API call: display name,
 * description, GET and POST routes, example URLs, parameters and an example POST body. Routes come
 * from the Get and Post attributes, parameters from properties tagged with ParameterAttribute, and
 * the JSON body from each parameter's key and example value.
 */
using System.ComponentModel;
using System.Reflection;
using Web.TORRALIX.Common.API;

namespace Application.TORRALIX.Bridge.Service.Api;

public sealed class ApiCallDescription
{
  public string Name { get; set; }
  public string? GetPath { get; set; }
  public string? PostPath { get; set; }
  public string? GetExampleUrl { get; set; }
  public string? PostExampleUrl { get; set; }
  public string? Description { get; set; }
  public string? ExamplePostJson { get; set; }

  public readonly List< ParameterDescription > ParameterDescriptions;

  public ApiCallDescription( Type type )
  {
    GetPath  = type.GetCustomAttribute< GetAttribute  >()?.Path;
    PostPath = type.GetCustomAttribute< PostAttribute >()?.Path;
    Name = type.GetCustomAttribute< DisplayNameAttribute >()?.DisplayName;
    if ( string.IsNullOrEmpty( Name ) )
      Name = type.Name;
    Description = type.GetCustomAttribute< DescriptionAttribute >()?.Description;
    // Both example URLs use the service's scheme, host binding and port. A missing route leaves
    // the URL ending in /api/.
    GetExampleUrl  = $"{(Program._HTTPS ? "https" : "http"  )}://{Program._HOST_BINDING}:{Program._PORT}/api/{GetPath}";
    PostExampleUrl = $"{(Program._HTTPS ? "https" : "http" )}://{Program._HOST_BINDING}:{Program._PORT}/api/{PostPath}";

    ParameterDescriptions = type.GetProperties()
      .Where( x => x.GetCustomAttribute( typeof( ParameterAttribute ) ) != null )
      .Select( x => new ParameterDescription( PostExampleUrl , x ) )
    .ToList();

    // For example, LocalGroups gives {"value":"public,test"}. Two parameters with the same key
    // would make Add throw.
    Dictionary< string, string > jsonObject = new();
    foreach ( var pd in ParameterDescriptions )
      jsonObject.Add( pd.Key , pd.ExampleValue ?? string.Empty );
    
    ExamplePostJson = System.Text.Json.JsonSerializer.Serialize( jsonObject );
  }
}
