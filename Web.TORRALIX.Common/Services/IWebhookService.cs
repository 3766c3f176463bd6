/*
 * Declares webhook management: setup on the web application, subscribing and unsubscribing from
 * HTTP requests (subscription is tied to an endpoint), and listing or removing active webhooks.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services;

public interface IWebhookService
{
	IEnumerable<Webhook> ActiveWebhooks { get; }

	bool Unsubscribe(Webhook webhook);
	void Init(WebApplication application);
	Task UnsubscribeAsync(HttpContext context);
	Task SubscribeAsync(HttpContext context, IBaseEndpoint endpoint);
}
