using Microsoft.AspNetCore.Builder;
using Web.TORRALIX.Common.Data;

namespace Web.TORRALIX.Common.Services;

public interface IWebSocketService
{
	/// <summary>
	/// Callers cannot add or remove connections through this read-only view; use AbortConnection to
	/// close one.
	/// </summary>
	IReadOnlyDictionary<Guid, WebSocketConnection> ActiveConnections { get; }

	/// <summary>
	///		Initializes the WebSocket endpoint.
	/// </summary>
	void Init(WebApplication app);

	/// <summary>
	///		Closes any active connection by its <paramref name="connectionId" />.
	/// </summary>
	void AbortConnection(Guid connectionId);

	/// <summary>
	///		Sends a message to all active connections.
	/// </summary>
	ServiceResponse Post(ValueDictionary valueDictionary);
}
