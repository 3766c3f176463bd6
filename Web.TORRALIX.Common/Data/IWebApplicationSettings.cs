namespace Web.TORRALIX.Common.Data;

/// <summary>The settings of the web application that Web.TORRALIX.Common reads.</summary>
public interface IWebApplicationSettings
{
	/// <summary>True when the service runs on HTTPS: API keys are required and the web UI needs a login.</summary>
	bool UseHttps { get; }
}
