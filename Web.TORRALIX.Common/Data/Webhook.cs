/*
 * Keeps one outgoing change subscription. A new webhook starts at once from a GET endpoint, while
 * one read back from LiteDB is started by Init. Each value the endpoint's DynamicValue emits runs
 * NotifyAsync. That method checks the stop flags and the key, then POSTs the path and the value,
 * or a placeholder where HideValue is set, to Callback. Failed posts are counted until the webhook
 * turns itself off.
 */
using System.Net;
using System.Reflection;
using System.Text;
using LiteDB;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Services;

namespace Web.TORRALIX.Common.Data;

/// <summary>
/// A change subscription on a GET endpoint, stored by <see cref="Services.Implementation.WebhookService"/>: each change of the
/// endpoint's value is POSTed to <see cref="Callback"/> as <c>{"key": path, "value": current value}</c>.
/// </summary>
public sealed class Webhook : IDisposable
{
	/// <summary>Failed deliveries past which the webhook stops.</summary>
	public const int MAX_FAIL_COUNT = 10;

	/// <summary>
	/// Shared by every webhook; the ten-second timeout bounds how long one slow callback can keep a
	/// delivery waiting.
	/// </summary>
	private static readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(10) };

	private ILogger m_logger;
	private ITokenValidationService m_tokenService;
	private IBaseEndpoint m_endpoint;
	private IDisposable? m_subscription;
	private int m_failCount;

	public ObjectId Id { get; set; }
	public string Path { get; set; }
	public Uri Callback { get; set; }
	public string? UserAgent { get; set; }
	public string? Address { get; set; }
	public DateTime InceptDate { get; set; }
	public IToken? Token { get; set; }
	public bool TokenRevoked { get; set; }
	public bool FailCountExceeded { get; set; }

	/// <summary>For LiteDB, which reads stored webhooks back; <see cref="Init"/> then starts them.</summary>
	public Webhook()
	{
	}

	public Webhook(IToken? token, ITokenValidationService tokenService, string? userAgent, IPAddress? address, ILogger logger, Uri callback, IBaseEndpoint endpoint)
	{
		Id = ObjectId.NewObjectId();
		// The endpoint type must carry a GetAttribute, otherwise reading Path here throws.
		Path = endpoint.GetType().GetCustomAttribute<GetAttribute>()!.Path;
		Callback = callback;
		UserAgent = userAgent;
		Address = address?.ToString();
		InceptDate = DateTime.UtcNow;
		Token = token;
		Init(logger, tokenService, endpoint);
	}

	/// <summary>Starts sending the changes of <paramref name="endpoint"/>.</summary>
	public void Init(ILogger logger, ITokenValidationService tokenService, IBaseEndpoint endpoint)
	{
		m_logger = logger;
		m_tokenService = tokenService;
		m_endpoint = endpoint;
		// Emitted values only trigger a delivery and are discarded; NotifyAsync reads the current
		// value again itself.
		m_subscription = endpoint.DynamicValue.Subscribe(async _ => await NotifyAsync());
	}

	private async Task NotifyAsync()
	{
		// Once either flag is set, every later change is ignored and no request is sent.
		if (FailCountExceeded || TokenRevoked)
		{
			return;
		}

		// The key is checked again at each change, so a revoked or expired key stops the webhook
		// at its next delivery.
		if (Token is not null && !m_tokenService.TryValidateToken(Token))
		{
			TokenRevoked = true;
			m_logger.LogWarning($"Webhook {Id} stopped: its API key is no longer valid.");
			return;
		}

		object? value = m_endpoint.HideValue ? "Value changed." : m_endpoint.DynamicValue.GetCurrentValue();
		try
		{
			using StringContent content = new(System.Text.Json.JsonSerializer.Serialize(new ChangeValueBody(Path, value)), Encoding.UTF8, "application/json");
			using HttpResponseMessage response = await _httpClient.PostAsync(Callback, content);
			response.EnsureSuccessStatusCode();
		}
		catch (Exception e)
		{
			// Interlocked keeps the count exact when deliveries overlap. Failures add up over the
			// webhook's life, since success never lowers the count, and the tenth one sets the
			// flag.
			FailCountExceeded = Interlocked.Increment(ref m_failCount) >= MAX_FAIL_COUNT;
			m_logger.LogWarning($"Webhook {Id} failed to reach {Callback}: {e.Message}" + (FailCountExceeded ? " It is disabled." : string.Empty));
		}
	}

	public void Dispose()
	{
		// Ends the subscription, which removes the PropertyChanged handler; the flags keep their
		// values.
		m_subscription?.Dispose();
	}
}
