using System.Reflection;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common.API;

namespace Web.TORRALIX.Common.Services;

/// <summary>Base of the services that reach the API's endpoints by path.</summary>
public abstract class BaseInteractionService
{
	private readonly IAPIService m_apiService;

	protected ILogger Logger { get; }

	/// <summary>The endpoints by GET path.</summary>
	protected IReadOnlyDictionary<string, IBaseEndpoint> GetEndpoints => ByPath<GetAttribute>(x => x.Path);

	/// <summary>The endpoints by POST path.</summary>
	protected IReadOnlyDictionary<string, IBaseEndpoint> PostEndpoints => ByPath<PostAttribute>(x => x.Path);

	protected BaseInteractionService(IAPIService apiService, ILogger logger)
	{
		m_apiService = apiService;
		Logger = logger;
	}

	/// <summary>
	/// Rebuilt by reflection on every read of GetEndpoints or PostEndpoints. Two endpoints with the
	/// same path make ToDictionary throw, and path keys match case-sensitively.
	/// </summary>
	private Dictionary<string, IBaseEndpoint> ByPath<TAttribute>(Func<TAttribute, string> path)
		where TAttribute : Attribute
	{
		return m_apiService.Endpoints
			.Where(x => x.GetType().GetCustomAttribute<TAttribute>() is not null)
			.ToDictionary(x => path(x.GetType().GetCustomAttribute<TAttribute>()!));
	}
}
