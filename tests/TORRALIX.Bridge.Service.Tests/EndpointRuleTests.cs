/*
 * Checks endpoint validation without a server: each endpoint is built by ActivatorUtilities from
 * one shared ServiceProvider and given values through SetValues. The provider's singletons, the
 * settings among them, live for the whole class, so a value accepted in one case stays set for the
 * next. A refused value must leave an error in the ServiceResponse and leave the endpoint's
 * current value untouched.
 */
using System.Net;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Services;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Api.Host;
using Application.TORRALIX.Bridge.Service.Api.Join;
using Application.TORRALIX.Bridge.Service.Api.Local;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;

namespace TORRALIX.Bridge.Service.Tests;

/// <summary>The rules the endpoints apply to the values posted to them.</summary>
public class EndpointRuleTests
{
    private static readonly ServiceProvider _services = new ServiceCollection()
        .AddSingleton(new BridgeSettings())
        .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>))
        .AddSingleton<HostViewModel>()
        .AddSingleton<ConnectionViewModel>()
        .AddSingleton<LocalViewModel>()
        .AddSingleton<ProxyHXTestService>()
        .BuildServiceProvider();

    private static IBaseEndpoint Create(Type endpoint) => (IBaseEndpoint)ActivatorUtilities.CreateInstance(_services, endpoint);

    private static ServiceResponse Post(IBaseEndpoint endpoint, string? value)
    {
        var response = new ServiceResponse();
        // Endpoints read the posted value under the key value, as in the JSON body {"value": ...}
        // that RunningService.PostAsync sends.
        endpoint.SetValues(response, new Dictionary<string, object?> { ["value"] = value });
        return response;
    }

    [Theory]
    [InlineData(typeof(HostPort), "65535", true)]
    [InlineData(typeof(HostPort), "0", false)]
    [InlineData(typeof(JoinPort), "65536", false)]
    [InlineData(typeof(HostBuffer), "3000", true)]
    [InlineData(typeof(JoinBuffer), "3001", false)]
    [InlineData(typeof(HostHXQuality), "400", true)]
    [InlineData(typeof(JoinHXQuality), "401", false)]
    [InlineData(typeof(LocalHXQuality), "9", false)]
    [InlineData(typeof(LocalHXInputsToEncode), "2", true)]
    [InlineData(typeof(HostHXInputsToEncode), "3", false)]
    [InlineData(typeof(JoinHXOutputEncoder), "3", true)]
    [InlineData(typeof(LocalHXOutputEncoder), "4", false)]
    [InlineData(typeof(JoinReflectionMode), "2", true)]
    [InlineData(typeof(HostReflectionMode), "-1", false)]
    [InlineData(typeof(HostHXCompatibilityMode), "yes", false)]
    [InlineData(typeof(JoinIPAddress), "::1", false)]
    [InlineData(typeof(JoinIPAddress), "10.1.010", true)]
    [InlineData(typeof(LocalHXSelectedGPU), "auto", true)]
    [InlineData(typeof(JoinHXSelectedGPU), "No Such GPU", false)]
    [InlineData(typeof(LocalSendGroups), "", false)]
    public void Endpoints_AcceptOnlyValuesInTheirRange(Type endpointType, string value, bool accepted)
    {
        var endpoint = Create(endpointType);
        var before = endpoint.DynamicValue.GetCurrentValue();

        var response = Post(endpoint, value);

        Assert.Equal(accepted, response.Error is null);
        if (!accepted)
            Assert.Equal(before, endpoint.DynamicValue.GetCurrentValue());
    }

    [Theory]
    [InlineData(typeof(HostSetEncryptionKey))]
    [InlineData(typeof(JoinSetEncryptionKey))]
    public void EncryptionKeyEndpoints_NeverAnswerWithTheKey(Type endpointType)
    {
        var endpoint = Create(endpointType);

        var set = Post(endpoint, "s3cret key");
        var missing = Post(endpoint, null);

        Assert.True(endpoint.HideValue);
        Assert.Equal("s3cret key", endpoint.DynamicValue.GetCurrentValue());
        // The key is stored, yet the answer to setting it must not contain it.
        Assert.DoesNotContain("s3cret", set.Content?.ToString());
        Assert.Equal((null, "Provided value was null."), (missing.Content, missing.Error));
    }

    [Fact]
    public async Task Webhook_StopsPastItsFailLimit()
    {
        var endpoint = Create(typeof(HostName));
        // The probe listener is closed before the port is used, so each webhook delivery to it is
        // expected to fail.
        var unreachable = new Uri($"http://127.0.0.1:{RunningService.FreePort()}/");
        using var webhook = new Webhook(null, null!, "test", IPAddress.Loopback, NullLogger.Instance, unreachable, endpoint);

        // Posting one change short of Webhook.MAX_FAIL_COUNT leaves the webhook active. The delay
        // gives those deliveries time to fail first.
        for (var i = 0; i < Webhook.MAX_FAIL_COUNT - 1; i++)
            Post(endpoint, $"name {i}");
        await Task.Delay(1000);
        Assert.False(webhook.FailCountExceeded);

        // This post brings the failure count to the limit, so FailCountExceeded turns true.
        Post(endpoint, "one more");
        await BridgeRuntimeTests.Until(() => webhook.FailCountExceeded, "fail count exceeded");
        // The webhook's path comes from the HostName endpoint it watches.
        Assert.Equal("host/bridge_name", webhook.Path);
    }
}
