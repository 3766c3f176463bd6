using Application.TORRALIX.Bridge.Common.Data;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Models;

/// <summary>The settings of a host, kept in service_settings.json: a bridge's settings and those of the connection it offers.</summary>
public class HostModel : BridgeModel, IConnectionData
{
    [Reactive]
    public string IPAddressString { get; set; }
    /// <summary>
    /// Default port of a new host or join, written as "port" in bridge.json.
    /// </summary>
    [Reactive]
    public ushort Port { get; set; } = 5990;
    [Reactive]
    public EReflectionMode ReflectionMode { get; set; }
    [Reactive]
    public string EncryptionKey { get; set; }
    [Reactive]
    public uint BufferLength { get; set; }
}
