/*
 * Encoder settings for the "proxyhx" section. Some serialized values are derived from UI-only
 * inputs marked JsonIgnore. The constructor binds Quality into Bitrate, and it binds the input,
 * encoder and compatibility choices into Codec. Both bindings run once at construction and again
 * whenever their inputs change. Parallel holds instance numbering that defaults to instance 1 of
 * 1.
 */
using System.Reactive.Linq;
using System.Text.Json.Serialization;

using Application.TORRALIX.Common;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Data;

public class Parallel : ReactiveObjectBase
{
    [Reactive]
    [JsonPropertyName("instance")]
    public uint Instance { get; set; }
    [Reactive]
    [JsonPropertyName("instance_total")]
    public uint InstanceTotal { get; set; }

    public Parallel()
    {
        Instance = 1;
        InstanceTotal = 1;
    }
}

public class ProxyHXRoot : ReactiveObjectBase, IHXEncoderSettingsData, IDataDefinition
{
    [Reactive]
    [JsonPropertyName("gpu")]
    public string SelectedGPU { get; set; }
    [Reactive]
    [JsonPropertyName("codec")]
    public string Codec { get; set; }
    [Reactive]
    [JsonPropertyName("bitrate")]
    public double Bitrate { get; set; }
    [Reactive]
    [JsonPropertyName("parallel")]
    public Parallel Parallel { get; set; }
    [Reactive]
    [JsonPropertyName("maxmachinecount")]
    public int MaxMachineCount { get; set; }
    [Reactive]
    [JsonPropertyName("machinefilter")]
    public bool MachineFilter { get; set; }

    [Reactive]
    [JsonIgnore]
    public uint Quality { get; set; }
    [Reactive]
    [JsonIgnore]
    public EInputsToEncode InputsToEncode { get; set; }
    [Reactive]
    [JsonIgnore]
    public EOutputEncoderType OutputEncoder { get; set; }
    [Reactive]
    [JsonIgnore]
    public bool TORRALIX4CompatibilityMode { get; set; }

    public ProxyHXRoot()
    {
        Parallel = new Parallel();
        MachineFilter = true;

        // Quality is divided by 100 and rounded to two decimals, so 1550 gives a Bitrate of 15.5.
        // The first emission sets Bitrate from the default Quality of 0.
        this.WhenAnyValue(x => x.Quality)
            .Select(x => Math.Round(x / 100.0, 2))
            .BindTo(this, x => x.Bitrate)
            .AddToDisposables(this);

        this.WhenAnyValue(x => x.InputsToEncode, x => x.OutputEncoder, x => x.TORRALIX4CompatibilityMode, (input, encoder, compat) =>
        {
            // The order of checks matters. A NONE input wins over everything else. After that, the
            // high-bandwidth output encoder yields "torralix" for any input, and no "_aac" suffix
            // is added.
            if (input == EInputsToEncode.NONE)
                return "none";

            if (encoder == EOutputEncoderType.TORRALIX_HIGH_BANDWIDTH)
                return "torralix";

            // Worked example: input ALL with encoder HEVC and compat on gives
            // "passthrough_hevc_aac". Pairs not listed give "none", and that value still gets the
            // suffix when compat is on.
            var codec = (input, encoder) switch
            {
                (EInputsToEncode.TORRALIX_HIGH_BANDWIDTH, EOutputEncoderType.H264) => "h264",
                (EInputsToEncode.TORRALIX_HIGH_BANDWIDTH, EOutputEncoderType.HEVC) => "hevc",
                (EInputsToEncode.TORRALIX_HIGH_BANDWIDTH, EOutputEncoderType.HEVC10) => "hevc10",

                (EInputsToEncode.ALL, EOutputEncoderType.H264) => "passthrough_h264",
                (EInputsToEncode.ALL, EOutputEncoderType.HEVC) => "passthrough_hevc",
                (EInputsToEncode.ALL, EOutputEncoderType.HEVC10) => "passthrough_hevc10",
                _ => "none"
            };

            return compat ? $"{codec}_aac" : codec;
        })
        .BindTo(this, x => x.Codec)
        .AddToDisposables(this);
    }
}
