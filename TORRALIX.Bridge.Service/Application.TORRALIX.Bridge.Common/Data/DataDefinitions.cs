using Application.TORRALIX.Common;

namespace Application.TORRALIX.Bridge.Common.Data;

/// <summary>The HX encoder settings, carried from a mode's model into <see cref="ProxyHXRoot"/>.</summary>
public interface IHXEncoderSettingsData : IDataDefinition
{
    string SelectedGPU { get; set; }
    uint Quality { get; set; }
    EInputsToEncode InputsToEncode { get; set; }
    EOutputEncoderType OutputEncoder { get; set; }
    bool TORRALIX4CompatibilityMode { get; set; }
}

/// <summary>The bridge's name and groups, carried from a mode's model into <see cref="BridgeLaunchConfig"/>.</summary>
public interface IBridgeData : IDataDefinition
{
    string BridgeName { get; set; }
    /// <summary>
    /// Groups sources are read from; outside Local mode also the groups they're sent to.
    /// </summary>
    string GroupNames { get; set; }
    string SendGroupNames { get; set; }
    bool UseAccessManagerGroups { get; set; }
}

/// <summary>The connection settings of a host or join, carried from its model into <see cref="BridgeLaunchConfig"/>.</summary>
public interface IConnectionData : IDataDefinition
{
    /// <summary>
    /// Written as "address" in bridge.json; for a join, the host it connects to.
    /// </summary>
    string IPAddressString { get; set; }
    ushort Port { get; set; }
    EReflectionMode ReflectionMode { get; set; }
    string EncryptionKey { get; set; }
    uint BufferLength { get; set; }
}
