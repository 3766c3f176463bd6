/*
 * Holds the bridge configuration saved as "bridge.json", with a shared root object under
 * "torralix" and launch options under "bridge". BridgeLaunchConfig mixes options that are
 * serialized with UI-only properties marked JsonIgnore. The reflection mode is never written
 * directly. Instead it is projected into three read-only flags, and each flag is left out of the
 * JSON unless it applies.
 */
using System.Text.Json.Serialization;

using Application.TORRALIX.Common;
using Application.TORRALIX.Common.Attributes;
using Application.TORRALIX.Common.Serialization.TORRALIX;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Data;

[WriteOnlySettings]
public class BridgeConfig : ApplicationSettings
{
    [Reactive]
    [JsonPropertyName("torralix")]
    public TORRALIXRoot TORRALIXRoot { get; set; }

    [Reactive]
    [JsonPropertyName("bridge")]
    public BridgeLaunchConfig LaunchConfig { get; set; }

    public override string GetSettingsFileName()
    {
        return "bridge.json";
    }
    /// <summary>
    /// Both child objects are created here, so code can read or write either section on a fresh
    /// instance without a null check.
    /// </summary>
    public BridgeConfig()
    {
        TORRALIXRoot = new TORRALIXRoot();
        LaunchConfig = new BridgeLaunchConfig();
    }
}

public class BridgeLaunchConfig : IConnectionData, IDataDefinition, IBridgeData
{
    [Reactive]
    [JsonIgnore]
    public string GroupNames { get; set; }
    [Reactive]
    [JsonIgnore]
    public string SendGroupNames { get; set; }
    [Reactive]
    [JsonIgnore]
    public bool UseAccessManagerGroups { get; set; }
    [Reactive]
    [JsonPropertyName("host")]
    public bool? Host { get; set; }
    [Reactive]
    [JsonPropertyName("join")]
    public bool? Join { get; set; }
    [Reactive]
    [JsonPropertyName("address")]
    public string IPAddressString { get; set; }
    [Reactive]
    [JsonPropertyName("port")]
    public ushort Port { get; set; }
    [Reactive]
    [JsonPropertyName("nolocal")]
    public bool? NoLocal { get; set; }

    [Reactive]
    [JsonIgnore]
    public EReflectionMode ReflectionMode { get; set; }

    /// <summary>
    /// WhenWritingNull means "reflect" is written as true only in NORMAL mode and left out in every
    /// other mode; for example, in SendOnly mode Reflect is null and only "sendonly": true appears.
    /// </summary>
    [JsonPropertyName("reflect")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Reflect => ReflectionMode == EReflectionMode.NORMAL ? true : null;

    /// <summary>
    /// WhenWritingDefault drops false, so at most one of "receiveonly" and "sendonly" is written,
    /// and neither is written in NORMAL mode.
    /// </summary>
    [JsonPropertyName("receiveonly")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool ReceiveOnly => ReflectionMode == EReflectionMode.ReceiveOnly;
    [JsonPropertyName("sendonly")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool SendOnly => ReflectionMode == EReflectionMode.SendOnly;

    [Reactive]
    [JsonPropertyName("srcgroups")]
    public string SourceGroups { get; set; }
    /// <summary>
    /// New instances start with Ntk true and Diag "info".
    /// </summary>
    [Reactive]
    [JsonPropertyName("ntk")]
    public bool? Ntk { get; set; } = true;
    [Reactive]
    [JsonPropertyName("diag")]
    public string Diag { get; set; } = "info";
    [Reactive]
    [JsonPropertyName("secure")]
    public string EncryptionKey { get; set; }
    [Reactive]
    [JsonPropertyName("bufferdelay")]
    public uint BufferLength { get; set; }
    [Reactive]
    [JsonPropertyName("id")]
    public string BridgeName { get; set; }
}
