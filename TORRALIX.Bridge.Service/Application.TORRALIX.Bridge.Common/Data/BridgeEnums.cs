namespace Application.TORRALIX.Bridge.Common.Data;

/// <summary>Which sources the HX encoder transcodes.</summary>
public enum EInputsToEncode
{
    /// <summary>Only TORRALIX High Bandwidth | HX sources.</summary>
    TORRALIX_HIGH_BANDWIDTH = 0,
    /// <summary>All sources.</summary>
    ALL = 1,
    /// <summary>None: do not transcode.</summary>
    NONE = 2
}

/// <summary>The codec the HX encoder sends.</summary>
public enum EOutputEncoderType
{
    /// <summary>
    /// The default on a new model, which sets no other encoder.
    /// </summary>
    H264 = 0,
    /// <summary>HEVC (h.265).</summary>
    HEVC = 1,
    /// <summary>HEVC 10-bit (h.265).</summary>
    HEVC10 = 2,
    /// <summary>TORRALIX High Bandwidth (SpeedHQ).</summary>
    TORRALIX_HIGH_BANDWIDTH = 3
}

/// <summary>Which way the bridge exposes sources.</summary>
public enum EReflectionMode
{
    /// <summary>Send and receive sources.</summary>
    NORMAL = 0,
    /// <summary>
    /// Written to bridge.json as "receiveonly": true; SendOnly as "sendonly": true.
    /// </summary>
    ReceiveOnly = 1,
    SendOnly = 2
}

/// <summary>The mode the service runs the bridge in.</summary>
public enum RuntimeMode
{
    None,
    Host,
    Join,
    Local
}
