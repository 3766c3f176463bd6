namespace Application.TORRALIX.Bridge.Common.Models;

/// <summary>The settings of a join, kept in service_settings.json: a host's settings, with the host's address in <see cref="HostModel.IPAddressString"/>.</summary>
public class ConnectionModel : HostModel
{
}
