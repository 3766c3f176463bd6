using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Common;

using ReactiveUI.Fody.Helpers;

namespace Application.TORRALIX.Bridge.Common.Models;

/// <summary>
/// The settings of a local bridge, kept in service_settings.json: its name, the groups it reads sources from,
/// the groups it sends them to, and the HX encoder settings.
/// </summary>
public class BridgeModel : ReactiveObjectBase, IBridgeData, IHXEncoderSettingsData
{
    [Reactive]
    public string BridgeName { get; set; } = Environment.MachineName;
    [Reactive]
    public string GroupNames { get; set; } = "public";
    [Reactive]
    public string SendGroupNames { get; set; } = "public";
    [Reactive]
    public bool UseAccessManagerGroups { get; set; }

    /// <summary>
    /// "Auto" is stored as a GPU name; the GPU endpoints accept it only when the test program lists
    /// it.
    /// </summary>
    [Reactive]
    public string SelectedGPU { get; set; } = "Auto";
    [Reactive]
    public uint Quality { get; set; } = 100;
    /// <summary>
    /// NONE, so nothing is transcoded until changed.
    /// </summary>
    [Reactive]
    public EInputsToEncode InputsToEncode { get; set; } = EInputsToEncode.NONE;
    [Reactive]
    public EOutputEncoderType OutputEncoder { get; set; }
    [Reactive]
    public bool TORRALIX4CompatibilityMode { get; set; }
}
