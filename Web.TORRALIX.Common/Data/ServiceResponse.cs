namespace Web.TORRALIX.Common.Data;

/// <summary>The answer of an API call, serialized to JSON: <c>{"content": …, "error": …}</c>.</summary>
public sealed class ServiceResponse
{
	public object? Content { get; private set; }

	public string? Error { get; private set; }

	/// <summary>
	/// Leaves Error as it was; only SetContentAndError sets both.
	/// </summary>
	public void SetContent(object? content)
	{
		Content = content;
	}

	public void SetError(string error)
	{
		Error = error;
	}

	public void SetContentAndError(object? content, string error)
	{
		Content = content;
		Error = error;
	}
}
