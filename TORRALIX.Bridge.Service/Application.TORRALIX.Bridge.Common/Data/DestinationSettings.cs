/*
 * Destination configuration saved as "dest_config.json", combining the shared "torralix" section
 * with the "proxyhx" encoder section. The constructor creates both sections, so neither is null on
 * a new instance.
 */
using System.Text.Json.Serialization;

using Application.TORRALIX.Common;
using Application.TORRALIX.Common.Attributes;
using Application.TORRALIX.Common.Serialization.TORRALIX;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Data;

[WriteOnlySettings]
public sealed class DestinationSettings : ApplicationSettings
{
    [Reactive]
    [JsonPropertyName("torralix")]
    public TORRALIXRoot TORRALIXRoot { get; set; }

    [Reactive]
    [JsonPropertyName("proxyhx")]
    public ProxyHXRoot ProxyHXRoot { get; set; }

    public override string GetSettingsFileName()
    {
        return "dest_config.json";
    }

    public DestinationSettings()
    {
        TORRALIXRoot = new TORRALIXRoot();
        ProxyHXRoot = new ProxyHXRoot();
    }
}
