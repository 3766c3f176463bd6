/*
 * Tests the bridge service's web UI in two ways: some tests start a real service with
 * RunningService and fetch pages over HTTP, while others render a single Blazor component in a
 * bUnit context with hand-built services. The login test does both and depends on the admin user
 * and role held in the identity database, so RemoveAdminAsync runs before it and again in its
 * finally block. The layout test renders in a separate method so that only a WeakReference comes
 * back, then forces collections until the closed layout is gone.
 */
using System.Runtime.CompilerServices;
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Logging;
using Application.TORRALIX.Bridge.Common.Services;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Pages;
using Application.TORRALIX.Bridge.Service.Services;
using Application.TORRALIX.Bridge.Service.ViewModels;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Radzen;
using Radzen.Blazor;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Identity;
using Web.TORRALIX.Common.Services;
using Web.TORRALIX.Common.Services.Implementation;
using BridgeLogSink = Application.TORRALIX.Bridge.Common.Data.LogSink;

namespace TORRALIX.Bridge.Service.Tests;

/// <summary>The screens of the web UI.</summary>
public class WebUiTests
{
    [Fact]
    public async Task IndexPage_PrerendersTheSidebarAndACardForEachEndpoint()
    {
        await using var service = await RunningService.StartAsync();

        var page = await service.Client.GetStringAsync("/");

        // Counts concrete IBaseEndpoint types in the service assembly and pins the count at 43, so
        // adding or removing an endpoint means changing this number.
        var endpoints = typeof(BaseInteractionPage).Assembly.GetTypes().Count(x => x.IsAssignableTo(typeof(IBaseEndpoint)) && !x.IsAbstract);
        Assert.Equal(43, endpoints);
        // Split returns one more piece than there are matches, so 43 cards give 44 pieces and the
        // subtraction yields 43.
        Assert.Equal(endpoints, page.Split("class=\"card rounded m-2\"").Length - 1);
        Assert.Contains("<b>Runtime Mode:</b> None", page);
        Assert.Contains("id=\"HostPort\"", page);
        Assert.Contains("<span>WebSockets</span>", page);
    }

    [Fact]
    public async Task WebSocketsPage_DocumentsTheStream()
    {
        await using var service = await RunningService.StartAsync();

        var page = await service.Client.GetStringAsync("websockets");

        Assert.Contains($"ws://localhost:{service.Port}/stream", page);
        // The documentation must contain this sample stream message exactly as written.
        Assert.Contains("""{"path":"host/port","values":{"value":"5990"}}""", page);
    }

    [Fact]
    public void KeysPage_CreatesAKeyInItsDialogAndDeletesIt()
    {
        using var database = new LocalDatabaseService();
        var tokens = new TokenValidationService(database);
        using var context = new BunitContext();
        // Loose mode makes unplanned JavaScript calls from the Radzen components return defaults
        // instead of throwing.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddSingleton<ITokenValidationService>(tokens);
        context.Services.AddScoped<DialogService>();
        // The dialog host is rendered on its own, and Keys opens its dialog through the shared
        // DialogService, so the dialog's contents are searched in this render rather than in the
        // page.
        var dialog = context.Render<RadzenDialog>();
        var keys = context.Render<Keys>();
        // The Guid makes the memo unique, so the Single lookups can't match keys made by other
        // runs.
        var memo = "bunit key " + Guid.NewGuid();

        keys.Find("h3.card-header button").Click();
        dialog.WaitForElement("input[placeholder=Memo]").Change(memo);
        dialog.FindAll("button").Single(x => x.TextContent.Contains("Create")).Click();
        // The key is read from the service itself, because its value is only known after Create.
        var created = tokens.Tokens.Single(x => x.Memo == memo);
        dialog.WaitForAssertion(() => Assert.Contains(created.Key, dialog.Markup));
        context.Services.GetRequiredService<DialogService>().Close();

        keys.WaitForAssertion(() => Assert.Contains(memo, keys.Markup));
        // Once the dialog is closed, the list shows the memo but never the full key.
        Assert.DoesNotContain(created.Key, keys.Markup);
        // The first button in the row deletes that key, which must remove it from the markup and
        // from the token service.
        keys.FindAll("tbody tr").Single(x => x.TextContent.Contains(memo)).QuerySelector("button")!.Click();

        Assert.DoesNotContain(memo, keys.Markup);
        Assert.DoesNotContain(tokens.Tokens, x => x.Memo == memo);
    }

    [Fact]
    public void LogPage_ShowsWarningsAndErrorsUntilCleared()
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        using var viewModel = new LoggingViewModel(BridgeLogSink._Instance);
        context.Services.AddSingleton(viewModel);
        var log = context.Render<Log>();

        BridgeLogSink._Instance.LogInformation("an information");
        BridgeLogSink._Instance.LogWarning("a warning");
        BridgeLogSink._Instance.LogError("an error");

        // Three entries are logged but only the warning and the error become alerts, so the count
        // is 2.
        log.WaitForAssertion(() => Assert.Equal(2, log.FindAll(".rz-alert").Count));
        Assert.DoesNotContain("an information", log.Markup);
        log.FindAll("button").Single(x => x.TextContent.Contains("Clear console")).Click();
        log.WaitForAssertion(() => Assert.Empty(log.FindAll(".rz-alert")));

        // Set again, the page still adds each entry once, shown at the time it was logged.
        log.Render(ParameterView.Empty);
        var loggedAt = new DateTime(2026, 1, 2, 3, 4, 5);
        // Adding straight to the view model's list, under its lock, skips the sink, so the entry
        // keeps the Timestamp set here.
        lock (viewModel.LogEntries)
            viewModel.LogEntries.Add(new LogEntry("an old warning", default, LogLevel.Warning, null) { Timestamp = loggedAt });
        log.WaitForAssertion(() => Assert.Single(log.FindAll(".rz-alert")));
        // The alert's span shows the timestamp in the default DateTime string format.
        Assert.Equal(loggedAt.ToString(), log.Find(".rz-alert span").TextContent);
    }

    [Fact]
    public async Task MainLayout_ShowsTheRuntimeInformationAndLetsGoOfItWhenClosed()
    {
        var settings = new BridgeSettings();
        using var host = new HostViewModel(settings, NullLogger<HostViewModel>.Instance);
        using var join = new ConnectionViewModel(settings, NullLogger<ConnectionViewModel>.Instance);
        using var local = new LocalViewModel(settings, NullLogger<LocalViewModel>.Instance);
        // The runtime service is built over three view models that share one BridgeSettings, and
        // it outlives the bUnit context made in RenderAndClose.
        using var runtime = new RuntimeInformationService(host, join, local);

        var layout = RenderAndClose(runtime);

        // The test's service provider may still compile its resolvers on the thread pool, holding the layout a moment.
        await BridgeRuntimeTests.Until(() =>
        {
            // Collecting, waiting for finalizers and collecting again also frees objects that only
            // became unreachable once their finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            return !layout.IsAlive;
        }, "the closed layout is released");
    }

    /// <summary>
    /// NoInlining keeps the context and the rendered layout in this method's own frame, so no
    /// strong reference to them stays on the caller's stack.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference RenderAndClose(RuntimeInformationService runtime)
    {
        using var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddRadzenComponents();
        context.Services.AddSingleton(runtime);
        context.Services.AddSingleton(new DiscoveryService(NullLogger<DiscoveryService>.Instance));
        var layout = context.Render<MainLayout>();
        Assert.Contains("<b>Runtime Mode:</b> None", layout.Markup);
        // Since the runtime service outlives the context, any handler the layout left on it would
        // keep the layout alive and make the caller's wait fail.
        return new WeakReference(layout.Instance);
    }

    [Fact]
    public async Task Login_SetsTheAdminPasswordOnTheFirstVisitThenSignsIn()
    {
        const string password = "Str0ng!Passw0rd";
        // Starts with no admin, because the page asks for a new password only while no admin
        // exists.
        await RemoveAdminAsync();
        try
        {
            await using (var identity = WebCommonTests.BuildIdentity())
            {
                using var scope = identity.Services.CreateScope();
                using var context = new BunitContext();
                context.AddAuthorization();
                var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
                var roles = scope.ServiceProvider.GetRequiredService<RoleManager<Role>>();
                // The managers come from the identity scope, so the page writes to the same store
                // that this test checks.
                context.Services.AddSingleton(users);
                context.Services.AddSingleton(roles);
                var login = context.Render<Login>();

                // "weak" has four characters and fails the six-character minimum.
                SetAdminPassword(login, "weak");
                login.WaitForAssertion(() => Assert.Contains("Passwords must be at least 6 characters.", login.Markup));

                // Where the admin role can't be made, the admin made before it is taken back, so that a retry can succeed.
                var leftRole = new Role("admin", true);
                // A pre-made admin role makes role creation fail, so the admin user created first
                // has to be deleted again.
                await roles.CreateAsync(leftRole);
                SetAdminPassword(login, password);
                login.WaitForAssertion(() => Assert.Contains("Role name 'admin' is already taken.", login.Markup));
                Assert.Null(await users.FindByNameAsync("admin"));
                await roles.DeleteAsync(leftRole);

                SetAdminPassword(login, password);
                // Once the admin exists, the page shows the sign-in form that posts to
                // /LoginInternal.
                login.WaitForAssertion(() => Assert.Contains("action=\"/LoginInternal\"", login.Markup));
            }

            using var certificate = new TestCertificate();
            await using var service = new RunningService(certificateSubject: certificate.Subject);
            await service.StartAsync();
            Assert.Contains("action=\"/LoginInternal\"", await service.Client.GetStringAsync("/"));

            // A wrong password brings the sign-in form back.
            var refused = await service.Client.PostAsync("LoginInternal", new FormUrlEncodedContent(new Dictionary<string, string> { ["Username"] = "admin", ["Password"] = "wrong" }));
            Assert.Contains("action=\"/LoginInternal\"", await refused.Content.ReadAsStringAsync());

            var signedIn = await service.Client.PostAsync("LoginInternal", new FormUrlEncodedContent(new Dictionary<string, string> { ["Username"] = "admin", ["Password"] = password }));
            Assert.Contains("<b>Runtime Mode:</b>", await signedIn.Content.ReadAsStringAsync());
            // A later request on the same client shows the API Keys entry, so the sign-in holds
            // beyond the login response.
            Assert.Contains("<span>API Keys</span>", await service.Client.GetStringAsync("/webhooks"));
        }
        finally
        {
            // Runs even when an assertion fails, so no admin is left for the next run.
            await RemoveAdminAsync();
        }
    }

    private static void SetAdminPassword(IRenderedComponent<Login> login, string password)
    {
        // The first input is the password and the second its confirmation, and both get the same
        // value.
        login.FindAll("input[type=password]")[0].Input(password);
        login.FindAll("input[type=password]")[1].Input(password);
        login.FindAll("button").Single(x => x.TextContent.Contains("Submit")).Click();
    }

    /// <summary>The Login page's admin, kept in the service's database on this machine.</summary>
    private static async Task RemoveAdminAsync()
    {
        await using var identity = WebCommonTests.BuildIdentity();
        using var scope = identity.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<User>>();
        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<Role>>();
        // The user is deleted before the role, and each deletion runs only if a match was found,
        // so an empty database is fine.
        if (await users.FindByNameAsync("admin") is User user)
            await users.DeleteAsync(user);
        if (await roles.FindByNameAsync("admin") is Role role)
            await roles.DeleteAsync(role);
    }
}
