/*
 * Tests of the Web.TORRALIX.Common pieces the service uses: API token generation and validation
 * against LocalDatabaseService, the ASP.NET Core Identity user and role store that
 * TORRALIXCommonServices.Init registers in HTTPS mode, and the log sinks that publish entries and
 * record facilities. The tests that write to the shared store remove what they added in finally.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Web.TORRALIX.Common;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Identity;
using Web.TORRALIX.Common.Logging;
using Web.TORRALIX.Common.Services.Implementation;

// The service's LiteDB file and the program's own folder are shared by the tests: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORRALIX.Bridge.Service.Tests;

public class WebCommonTests
{
    private sealed class HttpsSettings : IWebApplicationSettings
    {
        public bool UseHttps => true;
    }

    /// <summary>The web application with the services that Web.TORRALIX.Common registers in HTTPS mode, identity among them.</summary>
    internal static WebApplication BuildIdentity()
    {
        var builder = WebApplication.CreateBuilder();
        TORRALIXCommonServices.Init(new HttpsSettings(), builder);
        return builder.Build();
    }

    [Fact]
    public void TokenValidationService_ValidatesOnlyLiveKeys()
    {
        using var database = new LocalDatabaseService();
        var service = new TokenValidationService(database);
        var live = service.GenerateToken("test live", DateTime.UtcNow.AddDays(1));
        var expired = service.GenerateToken("test expired", DateTime.UtcNow.AddDays(-1));
        try
        {
            Assert.StartsWith("TORRALIX-", live.Key);
            // A key is the TORRALIX- prefix followed by 64 characters.
            Assert.Equal("TORRALIX-".Length + 64, live.Key.Length);
            // Validation works by key string, which hands back the matching token, or by token
            // object. One extra character or a past expiry makes it fail.
            Assert.True(service.TryValidateToken(live.Key, out var found));
            Assert.Equal(live.Id, found.Id);
            Assert.True(service.TryValidateToken(live));
            Assert.False(service.TryValidateToken(live.Key + "x", out _));
            Assert.False(service.TryValidateToken(expired.Key, out _));
            Assert.False(service.TryValidateToken(expired));
        }
        finally
        {
            Assert.True(service.TryRemoveToken(live));
            Assert.True(service.TryRemoveToken(expired));
        }
        // After removal the token is gone from the list and its key no longer validates.
        Assert.DoesNotContain(service.Tokens, x => x.Id == live.Id);
        Assert.False(service.TryValidateToken(live.Key, out _));
    }

    [Fact]
    public async Task UserStore_CreatesUsersWithPasswordsAndRoles()
    {
        await using var app = BuildIdentity();
        using var scope = app.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<Role>>();
        // A unique name keeps this user and role apart from any others in the shared store.
        var name = "test-" + Guid.NewGuid().ToString("N");
        var user = new User(name);
        var role = new Role(name, true);
        try
        {
            // A password that the validators reject fails creation, and no user is stored.
            var weak = await users.CreateAsync(new User(name + "-weak"), "weak");
            Assert.False(weak.Succeeded);
            Assert.Null(await users.FindByNameAsync(name + "-weak"));

            Assert.True((await users.CreateAsync(user, "Str0ng!Passw0rd")).Succeeded);
            Assert.True((await roles.CreateAsync(role)).Succeeded);
            // The user is not in the role until AddToRoleAsync is called.
            Assert.False(await users.IsInRoleAsync(user, name));
            Assert.True((await users.AddToRoleAsync(user, name)).Succeeded);

            var found = await users.FindByIdAsync(user.Id.ToString());
            Assert.Equal(name, found!.UserName);
            Assert.True(await users.IsInRoleAsync(found, name));
            Assert.Equal(new[] { name }, await users.GetRolesAsync(found));
            Assert.True(await users.CheckPasswordAsync(found, "Str0ng!Passw0rd"));
            Assert.False(await users.CheckPasswordAsync(found, "wrong"));
        }
        finally
        {
            // Cleanup runs even when an assertion fails, so no test user or role stays in the
            // store.
            await users.DeleteAsync(user);
            await roles.DeleteAsync(role);
        }
    }

    [Fact]
    public void LogSink_HandsLoggedEntriesToSubscribers()
    {
        var entries = new List<LogEntry>();
        // Only entries with this message are kept. The subscription ends right after the first
        // warning, so the second warning below must not be collected.
        using (LogSink._Instance.LogEntries.Subscribe(x => { if (x.Message == "test entry") entries.Add(x); }))
        {
            LogSink._Instance.LogWarning(new EventId(0, "Test:Entry"), "test entry");
        }
        LogSink._Instance.LogWarning("test entry");

        var entry = Assert.Single(entries);
        Assert.Equal(LogLevel.Warning, entry.LogLevel);
        // The facility is the part of the event name before the colon, so Test:Entry gives Test,
        // and only that part joins the facility list.
        Assert.Equal("Test", entry.Facility);
        Assert.Contains("Test", LogSink._Facilities);
        Assert.DoesNotContain("Test:Entry", LogSink._Facilities);

        // The service's own sink keeps its facilities the same way.
        Application.TORRALIX.Bridge.Common.Data.LogSink._Instance.LogWarning(new EventId(0, "Bridge : Status"), "test entry");
        // Here Bridge : Status gives Bridge, with the spaces around the colon dropped.
        Assert.Contains("Bridge", Application.TORRALIX.Bridge.Common.Data.LogSink._Facilities);
        Assert.DoesNotContain("Bridge : Status", Application.TORRALIX.Bridge.Common.Data.LogSink._Facilities);
    }
}
