/*
 * End-to-end tests that start the service through RunningService, each run with its own port and
 * folder, and drive it only through HTTP, a WebSocket, the command line and its home page. Answers
 * are JSON with content and error fields. Status messages change after the bridge reports in, so
 * they are polled with BridgeRuntimeTests.Until, which blocks on .Result inside its condition. The
 * HTTPS test creates an API key with the program's key commands before starting the service and
 * sends it in the x-api-key header.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;

namespace TORRALIX.Bridge.Service.Tests;

/// <summary>The jobs of the service, driven as a client drives them.</summary>
public class ServiceTests
{
    [Fact]
    public async Task HostSettings_AreSetAndRefusedThroughTheApi()
    {
        await using var service = await RunningService.StartAsync();

        Assert.Equal(("6001", null), Text(await service.PostAsync("host/port", "6001")));
        Assert.Equal("6001", (string?)await service.GetAsync("host/port"));

        // A refused value is answered with the error, and the content holds the value still in
        // effect, 6001.
        var (content, error) = await service.PostAsync("host/port", "0");
        Assert.Equal("6001", (string?)content);
        Assert.Equal("'0' must be in the range of 1-65535.", error);
    }

    [Fact]
    public async Task Join_StartsStopsAndKeepsOtherModesOut()
    {
        await using var service = await RunningService.StartAsync();
        // Join is refused before an address is set, as in
        // Join_CannotStartWithoutAValidAddressAndPort.
        Assert.Equal("Join is already running or incorrectly configured.", (await service.PostAsync("join/start")).Error);
        await service.PostAsync("join/ip_address", "127.0.0.1");
        await service.PostAsync("join/port", "6002");
        await service.PostAsync("join/bridge_name", "Studio J");

        Assert.Equal(("Join started.", null), Text(await service.PostAsync("join/start")));
        await BridgeRuntimeTests.Until(() => ((string?)service.GetAsync("join/status_message").Result)?.Contains("join \"Studio J\" on 127.0.0.1:6002") == true, "join status");
        // While Join runs, starting another mode is refused, and the message names the mode that
        // is running.
        Assert.Equal("Bridge service is already running in Join mode.", (await service.PostAsync("local/start")).Error);

        Assert.Equal(("Join stopped.", null), Text(await service.PostAsync("join/stop")));
        await BridgeRuntimeTests.Until(() => (string?)service.GetAsync("join/status_message").Result == "Join stopped.", "join stopped");
        // A second stop finds nothing running and is refused.
        Assert.Equal("Join is not running or failed to stop.", (await service.PostAsync("join/stop")).Error);
    }

    [Fact]
    public async Task Local_SettingsAreSetOnTheLocalModel()
    {
        await using var service = await RunningService.StartAsync();

        Assert.Equal(("studio", null), Text(await service.PostAsync("local/groups", "studio")));
        Assert.Equal(("public,office", null), Text(await service.PostAsync("local/send_groups", "public,office")));
        // The encoder is posted by number and answered as number and name. Host keeps its own
        // encoder at 0, so the local endpoint changes only the local model.
        Assert.Equal(("1 : HEVC", null), Text(await service.PostAsync("local/hx_output_encoder", "1")));
        Assert.Equal(1, (int?)await service.GetAsync("local/hx_output_encoder"));
        Assert.Equal(0, (int?)await service.GetAsync("host/hx_output_encoder"));

        Assert.Equal(("Local started.", null), Text(await service.PostAsync("local/start")));
        // The status shows the receive and send groups set above as studio -> public,office.
        await BridgeRuntimeTests.Until(() => ((string?)service.GetAsync("local/status_message").Result)?.Contains("groups studio -> public,office") == true, "local status");
        Assert.Equal(("Local stopped.", null), Text(await service.PostAsync("local/stop")));
        await BridgeRuntimeTests.Until(() => (string?)service.GetAsync("local/status_message").Result == "Local stopped.", "local stopped");
    }

    [Fact]
    public async Task AutoStart_RunsTheHostAndTheSidebarSaysSo()
    {
        // Auto-start mode 1 is expected to bring Host up with the service, without a start
        // request.
        await using var service = await RunningService.StartAsync(autoStartMode: 1);

        // A host bandwidth message shows the host has come up, and only then is the home page
        // sidebar read.
        await BridgeRuntimeTests.Until(() => service.GetAsync("host/bandwidth_message").Result is not null, "host bandwidth");
        var page = await service.Client.GetStringAsync("/");
        Assert.Contains("<b>Is Running:</b> True", page);
        Assert.Contains("<b>Runtime Mode:</b> Host", page);
        Assert.Contains("<b>Discovery Server Status:</b> Running", page);
    }

    [Fact]
    public async Task Settings_PersistAcrossARestart()
    {
        await using var service = await RunningService.StartAsync();
        await service.PostAsync("join/bridge_name", "Persisted");
        await service.PostAsync("local/hx_quality", "250");

        // StopAsync keeps the folder, so the restarted service reads the settings it saved there.
        await service.StopAsync();
        await service.StartAsync();

        Assert.Equal("Persisted", (string?)await service.GetAsync("join/bridge_name"));
        Assert.Equal(250, (int?)await service.GetAsync("local/hx_quality"));
    }

    [Fact]
    public async Task WebSocket_SetsValuesAndPushesChanges()
    {
        await using var service = await RunningService.StartAsync();
        using var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{service.Port}/stream"), default);

        // A message names an endpoint path and its values, like a POST body, and the answer
        // carries the content, 250 here.
        await socket.SendAsync(Encoding.UTF8.GetBytes("""{"path":"host/buffer","values":{"value":"250"}}"""), WebSocketMessageType.Text, true, default);
        Assert.Equal(250, (int?)(await ReceiveAsync(socket, x => x["content"] is not null))["content"]);

        // A change made over HTTP is pushed to the socket as a key and value message.
        await service.PostAsync("host/bridge_name", "Pushed");
        Assert.Equal("Pushed", (string?)(await ReceiveAsync(socket, x => (string?)x["key"] == "host/bridge_name"))["value"]);

        // An unknown path is answered on the socket with an error that names the path.
        await socket.SendAsync(Encoding.UTF8.GetBytes("""{"path":"host/nothing","values":{}}"""), WebSocketMessageType.Text, true, default);
        Assert.Equal("'host/nothing' is unknown.", (string?)(await ReceiveAsync(socket, x => x["error"] is not null))["error"]);
    }

    [Fact]
    public async Task Webhooks_DeliverChangesUntilUnsubscribed()
    {
        await using var service = await RunningService.StartAsync();
        var callback = $"http://127.0.0.1:{RunningService.FreePort()}/hook/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(callback);
        listener.Start();

        // Subscribing without a callback, or with one that is not a URL, is a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Client.GetAsync("api/host/groups/subscribe")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Client.GetAsync("api/host/groups/subscribe?callback=not-a-url")).StatusCode);
        var id = (string?)JsonNode.Parse(await service.Client.GetStringAsync($"api/host/groups/subscribe?callback={callback}"))!["content"];
        try
        {
            Assert.Contains(id!, await service.Client.GetStringAsync("webhooks"));
            await service.PostAsync("host/groups", "hooked");

            // The delivered request carries the changed key and value as JSON. WaitAsync fails the
            // test if nothing arrives within ten seconds.
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var body = JsonNode.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync())!;
            context.Response.Close();
            Assert.Equal(("host/groups", "hooked"), ((string?)body["key"], (string?)body["value"]));
        }
        finally
        {
            // Unsubscribing in finally removes the hook even when an assertion fails. A second
            // unsubscribe of the same ID is a bad request.
            Assert.Contains("Success.", await service.Client.GetStringAsync($"api/unsubscribe?id={id}"));
        }
        Assert.Equal(HttpStatusCode.BadRequest, (await service.Client.GetAsync($"api/unsubscribe?id={id}")).StatusCode);
    }

    [Fact]
    public async Task Https_KeysFromTheCommandLineGuardTheApi()
    {
        using var certificate = new TestCertificate();
        await using var service = new RunningService(certificateSubject: certificate.Subject);
        // newkey reads its prompts from standard input: the memo test key, then 1. Its printout
        // gives the ID and the token that serves as the API key.
        var created = await service.RunCommandAsync("newkey", "test key\n1\n");
        var id = Regex.Match(created, "ID: (\\w+)").Groups[1].Value;
        var key = Regex.Match(created, "Token: (\\S+)").Groups[1].Value;
        Assert.Contains($"ID: {id}; Memo: test key;", await service.RunCommandAsync("listkeys"));

        await service.StartAsync();
        // Without the key header the API answers Forbidden; with it, the same request succeeds.
        Assert.Equal(HttpStatusCode.Forbidden, (await service.Client.GetAsync("api/host/port")).StatusCode);
        service.Client.DefaultRequestHeaders.Add("x-api-key", key);
        Assert.Equal(HttpStatusCode.OK, (await service.Client.GetAsync("api/host/port")).StatusCode);
        await service.StopAsync();

        await service.RunCommandAsync("removekey", id + "\n");
        Assert.DoesNotContain(id, await service.RunCommandAsync("listkeys"));
        // Removing an ID that no longer exists, or never did, prints that no key with that ID
        // exists.
        Assert.Contains($"No key with ID: {id} exists.", await service.RunCommandAsync("removekey", id + "\n"));
        Assert.Contains("No key with ID: not-a-key exists.", await service.RunCommandAsync("removekey", "not-a-key\n"));
    }

    [Fact]
    public async Task KeyCommands_AreRefusedWithoutHttps()
    {
        await using var service = new RunningService();

        // With no certificate subject the settings turn HTTPS off, and the key commands refuse to
        // run.
        Assert.Contains("SSL is not enabled.", await service.RunCommandAsync("listkeys"));
    }

    private static (string?, string?) Text((JsonNode? Content, string? Error) answer) => ((string?)answer.Content, answer.Error);

    /// <summary>
    /// Reads messages until a JSON object passes the predicate, skipping the others, such as pushes
    /// from other changes. The ten-second token cancels the wait.
    /// </summary>
    private static async Task<JsonNode> ReceiveAsync(ClientWebSocket socket, Func<JsonNode, bool> match)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var buffer = new byte[64 * 1024];
        while (true)
        {
            var result = await socket.ReceiveAsync(buffer, timeout.Token);
            var message = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count))!;
            if (message is JsonObject && match(message))
                return message;
        }
    }
}
