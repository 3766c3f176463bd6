/*
 * Serves the "/stream" WebSocket endpoint and pushes two kinds of JSON messages to every valid
 * connection: each log entry from the LogSink and each change of an endpoint's dynamic value. Init
 * adds middleware that accepts sockets and keeps each one in m_connections while its read loop
 * runs. The constructor's subscriptions read that same dictionary when they broadcast. Post routes
 * a client's value dictionary to the matching post endpoint.
 */
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IO;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Logging;

namespace Web.TORRALIX.Common.Services.Implementation;

internal sealed class WebSocketService : BaseInteractionService, IWebSocketService {

    private readonly IWebApplicationSettings m_settings;
    private readonly ITokenValidationService m_tokenService;

    public IReadOnlyDictionary<Guid, WebSocketConnection> ActiveConnections => m_connections;
    private readonly ConcurrentDictionary<Guid, WebSocketConnection> m_connections = [];

    public WebSocketService (
        ILogger<WebSocketService> logger,
        LogSink logSink,
        IAPIService apiService,
        ITokenValidationService tokenService,
        IWebApplicationSettings settings
    ) : base(apiService, logger) {
        m_settings = settings;
        m_tokenService = tokenService;
        // Each entry is serialized once, and the same bytes go to every connection whose IsValid
        // is true. An exception from any send ends the loop for that entry and is swallowed.
        logSink.LogEntries.Subscribe(async x => {
            try {
                RecyclableMemoryStream logStream = streamManager.GetStream();
                logStream.Position = 0;
                await JsonSerializer.SerializeAsync(logStream, x);
                logStream.Position = 0;
                byte[] data = logStream.ToArray();
                foreach (KeyValuePair<Guid, WebSocketConnection> entry in m_connections.Where(e => e.Value.IsValid)) {
                    await entry.Value.InvokeAsync(data);
                }
            } catch {
                // Silently fail
            }
        });
        foreach (KeyValuePair<string, IBaseEndpoint> endpointPair in GetEndpoints) {
            IBaseEndpoint endpoint = endpointPair.Value;
            // Only endpoints whose dynamic value is a DynamicValue get a subscription. On each
            // change, the current value is read again and sent as a ChangeValueBody keyed by the
            // endpoint's dictionary key.
            if (endpoint.DynamicValue is not DynamicValue dynamicValue) { continue; }
            dynamicValue.Subscribe(async x => {
                try {
                    RecyclableMemoryStream dataStream = streamManager.GetStream();
                    object? currentValue = endpoint.DynamicValue.GetCurrentValue();
                    ChangeValueBody changeValue = new(endpointPair.Key, currentValue);
                    dataStream.Position = 0;
                    await JsonSerializer.SerializeAsync(dataStream, changeValue);
                    dataStream.Position = 0;
                    byte[] data = dataStream.ToArray();
                    foreach (KeyValuePair<Guid, WebSocketConnection> entry in m_connections.Where(e => e.Value.IsValid)) {
                        await entry.Value.InvokeAsync(data);
                    }
                } catch {
                    // Silently fail
                }
            });
        }
    }

    public void AbortConnection (Guid connectionId) {
        // Unknown ids are ignored. If this removal runs first, the TryRemove in Init's finally
        // block finds the key already gone and does nothing.
        if (!m_connections.TryGetValue(connectionId, out WebSocketConnection? connection)) { return; }
        connection.Dispose();
        m_connections.TryRemove(connectionId, out _);
        Logger.LogInformation($"WebSocket connection {connectionId} aborted by user.");
    }

    public ServiceResponse Post (ValueDictionary valueDictionary) {
        ServiceResponse response = new();
        // A null dictionary or empty path and an unknown path each return an error response. Only
        // a known path lets its endpoint fill the response.
        if (valueDictionary == null || string.IsNullOrEmpty(valueDictionary.Path)) {
            response.SetError("No path was provided or the JSON message was malformed.");
        } else {
            if (!PostEndpoints.TryGetValue(valueDictionary.Path, out IBaseEndpoint? endpoint)) {
                response.SetError("'" + valueDictionary.Path + "' is unknown.");
            } else {
                endpoint.SetValues(response, valueDictionary.Values);
            }
        }
        return response;
    }

    public void Init (WebApplication app) {
        app.Use(async (HttpContext context, RequestDelegate next) => {
            if (context.Request.Path == "/stream") {
                // With HTTPS on, a request without a valid x-api-key gets 403 before any upgrade.
                // Without HTTPS the key may be null.
                IToken? keyUsed = GetApiKey(context, m_tokenService);
                if (m_settings.UseHttps && keyUsed == null) {
                    context.Response.StatusCode = 403;
                    return;
                }
                if (context.WebSockets.IsWebSocketRequest) {
                    // The connection stays registered only while ReadAsync runs. The finally block
                    // removes it even if accepting or reading throws.
                    Guid guid = Guid.NewGuid();
                    try {
                        WebSocket ws = await context.WebSockets.AcceptWebSocketAsync();
                        WebSocketConnection wsc = new(context, ws, keyUsed, m_tokenService);
                        m_connections.TryAdd(guid, wsc);
                        await wsc.ReadAsync(this);
                    } finally {
                        m_connections.TryRemove(guid, out _);
                        Logger.LogInformation($"{context.Connection.RemoteIpAddress} disconnected.");
                    }
                } else {
                    context.Response.StatusCode = 400;
                }
            } else {
                await next(context);
            }
        });
    }

    private static readonly RecyclableMemoryStreamManager streamManager = new();

    private static IToken? GetApiKey (HttpContext context, ITokenValidationService tokenService) {
        // A token is returned only when the header is present and the service validates it;
        // otherwise the request counts as keyless.
        if (context.Request.Headers.TryGetValue("x-api-key", out var apiKey) && tokenService.TryValidateToken(apiKey, out IToken? token)) {
            return token;
        }
        return null;
    }

}
