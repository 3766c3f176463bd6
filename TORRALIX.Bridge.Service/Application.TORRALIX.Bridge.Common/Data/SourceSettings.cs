/*
 * Source configuration saved as "src_config.json", holding only the shared "torralix" section,
 * which the constructor creates so it is never null on a new instance.
 */
using System.Text.Json.Serialization;

using Application.TORRALIX.Common;
using Application.TORRALIX.Common.Attributes;
using Application.TORRALIX.Common.Serialization.TORRALIX;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Data;

[WriteOnlySettings]
public sealed class SourceSettings : ApplicationSettings
{
    [Reactive]
    [JsonPropertyName("torralix")]
    public TORRALIXRoot TORRALIXRoot { get; set; }

    public override string GetSettingsFileName()
    {
        return "src_config.json";
    }
    public SourceSettings()
    {
        TORRALIXRoot = new TORRALIXRoot();
    }
}
