namespace Application.TORRALIX.Bridge.Service.Data;

/// <summary>The mode the service starts by itself (<c>autoStartMode</c> in service_settings.json).</summary>
public enum AutoStartMode
{
    /// <summary>
    /// Zero is the enum default, so an unset value reads as None.
    /// </summary>
    None = 0,
    Host = 1,
    Join = 2,
    Local = 3
}
