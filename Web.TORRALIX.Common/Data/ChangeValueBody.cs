using System.Text.Json.Serialization;

namespace Web.TORRALIX.Common.Data;

/// <summary>A value change, sent to WebSocket clients and webhooks: <c>{"key": "host/port", "value": …}</c>.</summary>
public sealed class ChangeValueBody(string key, object? value)
{
	/// <summary>
	/// Fixed names, so the output does not depend on the serializer options in use.
	/// </summary>
	[JsonPropertyName("key")]
	public string Key { get; } = key;

	[JsonPropertyName("value")]
	public object? Value { get; } = value;
}
