using Microsoft.AspNetCore.Http;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.API;

public interface IBaseEndpoint
{
	/// <summary>True where the tracked value must not leave the service (webhooks get "Value changed." instead).</summary>
	bool HideValue { get; }

	/// <summary>The tracked property of the endpoint's subject.</summary>
	DynamicValue DynamicValue { get; }

	Task GetAsync(HttpContext context);

	Task PostAsync(HttpContext context);

	/// <summary>
	/// Sets every parameter, missing ones to null, then calls the endpoint; null values clears them
	/// all.
	/// </summary>
	void SetValues(ServiceResponse serviceResponse, IDictionary<string, object?>? values);
}
