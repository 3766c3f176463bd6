/*
 * Turns a list of endpoint types into live ASP.NET Core routes under "/api/". Init first maps the
 * types marked with GetAttribute, then those marked with PostAttribute. Each endpoint instance
 * comes from the service container and is kept in m_endpoints. When a POST path matches an
 * existing GET endpoint's path, the POST route reuses that instance, so one object serves both
 * verbs. When HTTPS is enabled in the settings, every request must pass the x-api-key check before
 * the endpoint handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services.Implementation;

internal sealed class APIService :
	IAPIService
{
	#region properties
	/// <summary>
	/// Exposes the instances resolved during Init; it stays empty until Init runs.
	/// </summary>
	public IReadOnlyList<IBaseEndpoint> Endpoints => m_endpoints;

	private readonly List<IBaseEndpoint> m_endpoints = new List<IBaseEndpoint>();
	#endregion
	#region member variables
	private readonly ITokenValidationService m_tokenService;
	private readonly IWebApplicationSettings m_applicationSettings;
	#endregion
	#region constructor
	//*************************************************************
	public APIService(IWebApplicationSettings applicationSettings, ITokenValidationService tokenService)
	//*************************************************************
	{
		m_tokenService = tokenService;
		m_applicationSettings = applicationSettings;
	}
	#endregion


	#region Public
	//*****************************************
	public void Init(WebApplication application, IEnumerable<Type> endpoints)
	//*****************************************
	{
		// The GET pass must run first, because the POST pass looks in m_endpoints for a GET
		// instance with the same path to reuse.
		SetupGetEndpoints(application, endpoints);
		SetupPostEndpoints(application, endpoints);
	}
	#endregion
	#region Private
	//*****************************************
	private void SetupGetEndpoints(WebApplication application, IEnumerable<Type> endpoints)
	//*****************************************
	{
		ILogger<IBaseEndpoint> log = application.Services.GetRequiredService<ILogger<IBaseEndpoint>>();
		// A type is mapped only if it implements IBaseEndpoint and has GetAttribute; any other
		// type in the list is skipped without a log entry.
		IEnumerable<Type> filtered = endpoints.Where(x => x.IsAssignableTo(typeof(IBaseEndpoint)) && x.GetCustomAttribute<GetAttribute>() != null);
		foreach (Type type in filtered)
		{
			string path = type.GetCustomAttribute<GetAttribute>().Path;
			log.LogInformation("GET endpoint configured for '" + path + "'");
			// The type must be registered in the container, or GetRequiredService throws during
			// startup.
			IBaseEndpoint endpoint = (IBaseEndpoint)application.Services.GetRequiredService(type);
			m_endpoints.Add(endpoint);
			// For example, a path of "status" becomes the route "/api/status".
			application.MapGet("/api/" + path, async delegate(HttpContext context) {
				// When UseHttps is false, no API key is checked and every caller reaches the
				// endpoint.
				if (m_applicationSettings.UseHttps && !(await ValidateHeadersAsync(context, m_tokenService)))
				{
					return;
				}
				await endpoint.GetAsync(context);
			});
		}
	}


	//*****************************************
	private void SetupPostEndpoints(WebApplication application, IEnumerable<Type> endpoints)
	//*****************************************
	{
		ILogger<IBaseEndpoint> logger = application.Services.GetRequiredService<ILogger<IBaseEndpoint>>();
		IEnumerable<Type> filtered = endpoints.Where(x => x.IsAssignableTo(typeof(IBaseEndpoint)) && x.GetCustomAttribute<PostAttribute>() != null);
		foreach (Type type in filtered)
		{
			string path = type.GetCustomAttribute<PostAttribute>().Path;
			logger.LogInformation("POST endpoint configured for '" + path + "'");
			// SingleOrDefault throws if two stored instances have GetAttribute paths equal to this
			// one, so that case stops startup.
			IBaseEndpoint endpoint = m_endpoints.SingleOrDefault(x => x.GetType().GetCustomAttribute<GetAttribute>()?.Path == path);
			if (endpoint == null)
			{
				endpoint = (IBaseEndpoint)application.Services.GetRequiredService(type);
				m_endpoints.Add(endpoint);
			}
			application.MapPost("/api/" + path, async delegate(HttpContext context) {
				if (m_applicationSettings.UseHttps && !(await ValidateHeadersAsync(context, m_tokenService)))
				{
					return;
				}
				await endpoint.PostAsync(context);
			});
		}
	}


	//*****************************************
	private static async Task<bool> ValidateHeadersAsync(HttpContext context, ITokenValidationService tokenService)
	//*****************************************
	{
		// Passes only when the header is present and the token service matches it to a stored
		// token; otherwise the response is finished here with 403.
		if (context.Request.Headers.TryGetValue("x-api-key", out var value) && tokenService.TryValidateToken(value, out _))
		{
			return true;
		}
		context.Response.StatusCode = 403;
		await context.Response.WriteAsync("Invalid API key.");
		return false;
	}
	#endregion
}
