using Microsoft.AspNetCore.Builder;
using Web.TORRALIX.Common.API;

namespace Web.TORRALIX.Common.Services;

/// <summary>
/// Callers pick endpoints from Endpoints by the Get or Post attribute on each type.
/// </summary>
public interface IAPIService
{
	/// <summary>The endpoints mapped by <see cref="Init"/>, one instance a type.</summary>
	IReadOnlyList<IBaseEndpoint> Endpoints { get; }

	/// <summary>Maps the GET and POST routes of the <paramref name="endpoints"/> types under <c>/api/</c>.</summary>
	void Init(WebApplication application, IEnumerable<Type> endpoints);
}
