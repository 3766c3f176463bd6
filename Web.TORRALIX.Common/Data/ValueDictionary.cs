namespace Web.TORRALIX.Common.Data;

/// <summary>A WebSocket message setting values: <c>{"path": "host/port", "values": {"value": "5990"}}</c>.</summary>
public sealed class ValueDictionary
{
	/// <summary>The POST path of the endpoint.</summary>
	public string? Path { get; set; }

	/// <summary>The endpoint's parameters by key.</summary>
	public Dictionary<string, object?>? Values { get; set; }
}
