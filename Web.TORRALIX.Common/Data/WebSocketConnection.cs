using System.Net.WebSockets;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Web.TORRALIX.Common.Services;

namespace Web.TORRALIX.Common.Data;

/// <summary>A client connected to the <c>/stream</c> WebSocket.</summary>
public sealed class WebSocketConnection : IDisposable
{
	private readonly HttpContext m_context;
	private readonly WebSocket m_webSocket;
	private readonly IToken? m_token;
	private readonly ITokenValidationService m_tokenService;
	private readonly SemaphoreSlim m_sendLock = new(1, 1);

	public WebSocketConnection(HttpContext context, WebSocket webSocket, IToken? token, ITokenValidationService tokenService)
	{
		m_context = context;
		m_webSocket = webSocket;
		m_token = token;
		m_tokenService = tokenService;
	}

	/// <summary>False once the socket is closed or, where a key was used, once that key no longer validates.</summary>
	public bool IsValid => m_webSocket.State == WebSocketState.Open && (m_token is null || m_tokenService.TryValidateToken(m_token));

	/// <summary>Reads text messages until the client closes, answering each <see cref="ValueDictionary"/> with the response of <paramref name="service"/>.</summary>
	public async Task ReadAsync(IWebSocketService service)
	{
		// A message longer than 4096 bytes arrives in parts, collected in message until
		// EndOfMessage.
		byte[] buffer = new byte[4096];
		using MemoryStream message = new();
		try
		{
			// Checked before each receive, so a key that stops validating ends the reading only
			// once the next message arrives.
			while (IsValid)
			{
				WebSocketReceiveResult result = await m_webSocket.ReceiveAsync(buffer, m_context.RequestAborted);
				if (result.MessageType == WebSocketMessageType.Close)
				{
					// Not tied to the request's abort token, so the close handshake is not
					// cancelled with it.
					await m_webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
					return;
				}

				message.Write(buffer, 0, result.Count);
				if (!result.EndOfMessage)
				{
					continue;
				}

				ValueDictionary? valueDictionary = null;
				try
				{
					valueDictionary = JsonSerializer.Deserialize<ValueDictionary>(message.ToArray(), JsonSerializerOptions.Web);
				}
				catch (JsonException)
				{
					// Answered below as a malformed message.
				}
				// Cleared after parsing, so the next message starts empty.
				message.SetLength(0);

				ServiceResponse response = service.Post(valueDictionary!);
				await InvokeAsync(JsonSerializer.SerializeToUtf8Bytes(response, JsonSerializerOptions.Web));
			}
		}
		catch (Exception e) when (e is WebSocketException or OperationCanceledException)
		{
			// The client went away without closing.
		}
	}

	/// <summary>Sends <paramref name="data"/> as one text message.</summary>
	public async Task InvokeAsync(byte[] data)
	{
		// A WebSocket allows one send at a time, and answers sent from ReadAsync may coincide with
		// pushed changes.
		await m_sendLock.WaitAsync();
		try
		{
			await m_webSocket.SendAsync(data, WebSocketMessageType.Text, true, m_context.RequestAborted);
		}
		finally
		{
			m_sendLock.Release();
		}
	}

	public void Dispose()
	{
		m_webSocket.Dispose();
		m_sendLock.Dispose();
	}
}
