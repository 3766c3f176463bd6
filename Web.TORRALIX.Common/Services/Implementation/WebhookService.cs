/*
 * Manages webhook subscriptions for the API endpoints, keeping each webhook both in a LiteDB
 * collection and in an in-memory map keyed by its id string. Init maps a subscribe route for every
 * endpoint plus one unsubscribe route, then restores the stored webhooks and re-initialises them
 * against their endpoints. Subscribing builds a Webhook from the caller's token, user agent, IP
 * and callback URL, then adds it to the map before inserting it into the database. Unsubscribing
 * removes from the map first and deletes the database row only if that removal succeeded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services.Implementation;

internal sealed class WebhookService :
	BaseInteractionService,
	IWebhookService
{
	#region properties
	public IEnumerable<Webhook> ActiveWebhooks => m_webhookCollection.FindAll();
	#endregion
	#region member variables
	/// <summary>
	/// Persistent store; GetCollection&lt;Webhook&gt;() names it after the type.
	/// </summary>
	public ILiteCollection<Webhook> m_webhookCollection;
	private readonly ITokenValidationService m_tokenService;
	private readonly IWebApplicationSettings m_settings;
	/// <summary>
	/// Holds the live, initialised webhooks. Only entries present here count as removable.
	/// </summary>
	private ConcurrentDictionary<string, Webhook> m_webhooks;
	#endregion
	#region constructor
	//****************************************************************************************************************
	public WebhookService(ILogger<WebhookService> logger, IAPIService apiService, ITokenValidationService tokenService, IWebApplicationSettings settings, ILocalDatabaseService databaseService) : base(apiService, logger)
	//****************************************************************************************************************
	{
		m_tokenService = tokenService;
		m_settings = settings;
		m_webhookCollection = databaseService.GetCollection<Webhook>();
		m_webhooks = new ConcurrentDictionary<string, Webhook>();
	}
	#endregion


	#region implementation
	//*******************************************
	public void Init(WebApplication application)
	//*******************************************
	{
		// The unsubscribe route is shared by all endpoints, and the webhook id alone selects the
		// subscription.
		application.MapGet("/api/unsubscribe", UnsubscribeAsync);
		foreach (KeyValuePair<string, IBaseEndpoint> endpoint in GetEndpoints)
		{
			// For example, an endpoint key of "status" gives the route "/api/status/subscribe".
			application.MapGet("/api/" + endpoint.Key + "/subscribe", async delegate(HttpContext context) {
				await SubscribeAsync(context, endpoint.Value);
			});
		}
		foreach (Webhook activeWebhook in ActiveWebhooks)
		{
			// Stored webhooks are looked up by their saved Path, so each Path must still be a key
			// of GetEndpoints.
			activeWebhook.Init(Logger, m_tokenService, GetEndpoints[activeWebhook.Path]);
			m_webhooks.TryAdd(activeWebhook.Id.ToString(), activeWebhook);
		}
	}


	//************************************************************************
	public async Task SubscribeAsync(HttpContext context, IBaseEndpoint endpoint)
	//************************************************************************
	{
		// Returns null when the header is missing or no stored token matches. With UseHttps off,
		// that null is still passed into the new Webhook.
		IToken headerApiKey = GetApiKey(context, m_tokenService);
		if (m_settings.UseHttps && headerApiKey == null)
		{
			context.Response.StatusCode = 403;
			await context.Response.WriteAsync("Invalid API key.");
			return;
		}

		ServiceResponse response = new ServiceResponse();
		// Only the first "callback" value is used, and a missing parameter yields null.
		string callbackURL = context.Request.Query["callback"].FirstOrDefault();
		bool callbackNotEmpty = !string.IsNullOrEmpty(callbackURL);
		// TryCreate fails for null and for relative strings such as "hook", so only absolute URLs
		// are accepted.
		bool goodUrl = Uri.TryCreate(callbackURL, UriKind.Absolute, out var uri);
		if (callbackNotEmpty && goodUrl)
		{
			Webhook webhook = new Webhook(headerApiKey, m_tokenService, context.Request.Headers.UserAgent.FirstOrDefault(), context.Connection.RemoteIpAddress, Logger, uri, endpoint);
			// The id is returned with 200 whatever AddWebhook reports.
			AddWebhook(webhook);
			response.SetContent(webhook.Id.ToString());
			context.Response.StatusCode = 200;
			await context.Response.WriteAsJsonAsync(response);
		}
		else if (callbackNotEmpty && !goodUrl)
		{
			response.SetError("'" + callbackURL + "' is not a valid URL.");
			context.Response.StatusCode = 400;
			await context.Response.WriteAsJsonAsync(response);
		}
		else
		{
			response.SetError("The 'callback' query parameter is required.");
			context.Response.StatusCode = 400;
			await context.Response.WriteAsJsonAsync(response);
		}
	}


	//******************************************
	public bool Unsubscribe(string id)
	//******************************************
	{
		// The database is tried first, then the in-memory map as a fallback.
		Webhook webhook = m_webhookCollection.FindById(id);
		if (webhook == null && !m_webhooks.TryGetValue(id, out webhook))
		{
			return false;
		}
		return Unsubscribe(webhook);
	}


	//******************************************
	public bool Unsubscribe(Webhook webhook)
	//******************************************
	{
		bool removed = false;
		if (webhook != null)
		{
			ObjectId id = webhook.Id;
			// The out parameter replaces the argument with the instance held in the map, so that
			// stored instance is the one disposed.
			if (m_webhooks.Remove(webhook.Id.ToString(), out webhook))
			{
				webhook.Dispose();
				removed = m_webhookCollection.Delete(id);
			}
		}
		return removed;
	}


	//**************************************************
	public async Task UnsubscribeAsync(HttpContext context)
	//**************************************************
	{
		IToken headerApiKey = GetApiKey(context, m_tokenService);
		if (m_settings.UseHttps && headerApiKey == null)
		{
			context.Response.StatusCode = 403;
			await context.Response.WriteAsync("Invalid API key.");
			return;
		}

		ServiceResponse response = new ServiceResponse();
		// Only the first "id" value is used; an empty value counts as missing.
		string id = context.Request.Query["id"].FirstOrDefault();
		if (!string.IsNullOrEmpty(id))
		{
			if (Unsubscribe(id))
			{
				response.SetContent("Success.");
				context.Response.StatusCode = 200;
				await context.Response.WriteAsJsonAsync(response);
			}
			else
			{
				response.SetError("'" + id + "' is not a valid ID.");
				context.Response.StatusCode = 400;
				await context.Response.WriteAsJsonAsync(response);
			}
		}
		else
		{
			response.SetError("The 'id' query parameter is required.");
			context.Response.StatusCode = 400;
			await context.Response.WriteAsJsonAsync(response);
		}
	}
	#endregion
	#region private
	//******************************************
	private bool AddWebhook(Webhook webhook)
	//******************************************
	{
		// The database insert happens only when the id was not already in the map, so an id is
		// never inserted twice through this path.
		bool added = m_webhooks.TryAdd(webhook.Id.ToString(), webhook);
		if (added)
		{
			m_webhookCollection.Insert(webhook);
		}
		return added;
	}


	//******************************************
	private static IToken GetApiKey(HttpContext context, ITokenValidationService tokenService)
	//******************************************
	{
		if (context.Request.Headers.TryGetValue("x-api-key", out var value) && tokenService.TryValidateToken(value, out var tokenValue))
		{
			return tokenValue;
		}
		return null;
	}
	#endregion
}
