namespace Web.TORRALIX.Common.API;

/// <summary>Maps an endpoint to <c>GET /api/{Path}</c>.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class GetAttribute(string path) : Attribute
{
	/// <summary>
	/// Webhook takes its Path from this attribute; an endpoint without it cannot get a webhook.
	/// </summary>
	public string Path { get; } = path;
}

/// <summary>Maps an endpoint to <c>POST /api/{Path}</c>.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class PostAttribute(string path) : Attribute
{
	public string Path { get; } = path;
}

/// <summary>Marks an endpoint property that a POST sets from the JSON body's <see cref="Key"/>.</summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class ParameterAttribute(string key, bool isOptional, string exampleValue, string description) : Attribute
{
	/// <summary>
	/// Matched exactly against the body's keys, case included.
	/// </summary>
	public string Key { get; } = key;
	public bool IsOptional { get; } = isOptional;
	public string ExampleValue { get; } = exampleValue;
	public string Description { get; } = description;
}
