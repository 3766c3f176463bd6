using Application.TORRALIX.Bridge.Service.Api;
using Microsoft.AspNetCore.Components;
using Web.TORRALIX.Common.API;

namespace Application.TORRALIX.Bridge.Service.Pages;

/// <summary>
/// Base of the pages that show the API: <see cref="Descriptions"/> describes each endpoint class.
/// </summary>
public abstract class BaseInteractionPage : LayoutComponentBase
{
	/// <summary>
	/// Built once per process, on first access. It scans the assembly of ApiCallDescription for
	/// concrete IBaseEndpoint types and sorts them by full name, so the order is stable between
	/// runs.
	/// </summary>
	private static readonly Lazy<IReadOnlyList<ApiCallDescription>> _descriptions = new(() => typeof(ApiCallDescription).Assembly.GetTypes()
		.Where(x => x.IsAssignableTo(typeof(IBaseEndpoint)) && !x.IsAbstract)
		.OrderBy(x => x.FullName)
		.Select(x => new ApiCallDescription(x))
		.ToList());

	/// <summary>The endpoints, host first, then join and local.</summary>
	protected IReadOnlyList<ApiCallDescription> Descriptions => _descriptions.Value;
}
