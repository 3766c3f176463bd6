/*
 * Starts the bridge as an ASP.NET Core host that can run as a Windows service. When command-line
 * arguments are given, it performs one API-key command instead and exits. Main refuses to start
 * while another process holds a global mutex, then loads BridgeSettings. It configures Kestrel,
 * logging, singletons, optional Blazor services and every endpoint type on the shared builder
 * before building. The normal path then sets up the API, middleware, websockets and webhooks and
 * runs. TokenWizard gathers console input before the build and returns a delegate that acts on the
 * built services.
 */
#pragma warning disable IDE1006 // Naming Styles
using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Bridge.Common.Services;
using Application.TORRALIX.Bridge.Common.ViewModels;
using Application.TORRALIX.Bridge.Service.Api;
using Application.TORRALIX.Bridge.Service.Services;
using Application.TORRALIX.Bridge.Service.ViewModels;
using Application.TORRALIX.Common;
using LiteDB;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;
using Radzen;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using Web.TORRALIX.Common;
using Web.TORRALIX.Common.API;
using Web.TORRALIX.Common.Data;
using Web.TORRALIX.Common.Extensions;
using Web.TORRALIX.Common.Identity;
using Web.TORRALIX.Common.Services;

namespace Application.TORRALIX.Bridge.Service
{
public class Program
{
    /// <summary>
    /// Set from the loaded settings at the start of Main. They are static, so they can be read
    /// without resolving services.
    /// </summary>
    public static int _PORT { get; private set; }
    public static bool _HTTPS { get; private set; }
    public static string _HOST_BINDING { get; private set; }
    public static bool _ENABLE_WEB_CONTENT { get; private set; }

    /// <summary>
    /// Any status other than Stopped, including pending states, counts as running. A failed query,
    /// such as for a service that is not installed, yields false.
    /// </summary>
    private static bool IsServiceRunning()
    {
        try
        {
            var sc = new ServiceController("TORRALIX Bridge Service");
            return sc.Status != ServiceControllerStatus.Stopped;
        }
        catch
        {
            return false;
        }
    }

    public static void Main(string[] args)
    {
        // Throws before any configuration is read if another process holds the bridge mutex.
        ProcessCheck();
        var config = GetConfig();
        _PORT = config.Port;
        _HTTPS = config.UseHttps;
        _ENABLE_WEB_CONTENT = config.EnableWebContent;
        _HOST_BINDING = config.HostBinding == "0.0.0.0" || config.HostBinding == "127.0.0.1" ? "localhost" : config.HostBinding;

        Action<IServiceProvider>? tokenAction = default;
        var builder = TORRALIXApplication._HostBuilder;

        if (_ENABLE_WEB_CONTENT)
        {
            builder.Services.AddRazorPages();
            builder.Services.AddServerSideBlazor();
            builder.WebHost.UseStaticWebAssets();
        }

        TORRALIXCommonServices.Init(config, builder);

        builder.WebHost.ConfigureKestrel(serverOptions =>
        {
            // Listens on the raw configured address, not the mapped _HOST_BINDING. IPAddress.Parse
            // throws for a value that is not an IP literal, such as a host name.
            serverOptions.Listen(IPAddress.Parse(config.HostBinding), config.Port, listenOptions =>
            {
                // With HTTPS and a certificate from the settings, that certificate is used. With
                // HTTPS but no certificate, the parameterless UseHttps falls back to Kestrel's
                // default certificate. Without HTTPS, the endpoint stays plain HTTP.
                if (config.UseHttps && config.TryGetCertificate(out var certificate))
                {
                    listenOptions.UseHttps(certificate);
                    _HOST_BINDING = certificate?.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false);
                }
                else if (config.UseHttps)
                {
                    listenOptions.UseHttps();
                }
            });
        });

        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "TORRALIX Bridge Service";
        });

        builder.Services.AddHostedService<Services.WindowsBackgroundService>();
        // This is the same instance that LogSinkProvider returns, so injected consumers see the
        // entries that framework logging produces.
        builder.Services.AddSingleton(LogSink._Instance);

        builder.Logging.AddProvider(new LogSinkProvider());
        if (OperatingSystem.IsWindows())
        {
        builder.Logging.AddEventLog(settings =>
        {
            settings.SourceName = "TORRALIX Bridge Service";
            // Only Warning, Error and Critical reach the Windows event log. This filter does not
            // apply to the sink.
            settings.Filter = (_, level) => level == LogLevel.Error || level == LogLevel.Critical || level == LogLevel.Warning;
        });
        }

        builder.Services.AddSingleton<SettingsService>();
        builder.Services.AddSingleton<RuntimeInformationService>();

        // One settings object is registered under both its interface and its concrete type, so
        // both resolve to the same instance.
        builder.Services.AddSingleton<IWebApplicationSettings>(_ => config);
        builder.Services.AddSingleton(config);
        builder.Services.AddSingleton<HostViewModel>();
        builder.Services.AddSingleton<ConnectionViewModel>();
        builder.Services.AddSingleton<LocalViewModel>();
        builder.Services.AddSingleton<ProxyHXTestService>();
        builder.Services.AddSingleton<DiscoveryService>();
        builder.Services.AddSingleton<LoggingViewModel>();

        if (_ENABLE_WEB_CONTENT)
        {
            // Scoped, so each Blazor connection gets its own instances. They exist only when web
            // content is enabled.
            builder.Services.AddScoped<DialogService>();
            builder.Services.AddScoped<TooltipService>();
            builder.Services.AddScoped<ContextMenuService>();
            builder.Services.AddScoped<NotificationService>();
        }

        // Collects every concrete IBaseEndpoint type from the assembly of ApiCallDescription, and
        // the same list is later passed to the API service's Init. Registration has to happen
        // before Build, because the service collection cannot change afterwards.
        var endpoints = typeof(ApiCallDescription).Assembly.GetTypes().Where(x => x.IsAssignableTo(typeof(IBaseEndpoint)) && !x.IsAbstract).ToList();
        endpoints.ForEach(x => builder.Services.AddTransient(x)); // MUST RUN FIRST

        if (args.Any())
        {
            // Key commands require HTTPS. Without it the process prints a message and exits before
            // the host is built.
            if (!_HTTPS)
            {
                Console.WriteLine("SSL is not enabled. API key managment is only available when using SSL.");
                return;
            }

            // The prompts run now, before the build, and the returned delegate runs later against
            // the built services. A null result means an unknown command, invalid input or a
            // running service.
            tokenAction = TokenWizard(args);

            // Removes every logging provider registered so far, including the sink and the event
            // log, for the key command run.
            builder.Logging.ClearProviders();
        }

        var WebApp = TORRALIXApplication.Build();
        
        if (args.Any())
        {
            // A refusal or bad input from TokenWizard also lands here, so a refusal prints its own
            // message and then this one.
            if (tokenAction is null)
            {
                Console.WriteLine("Invalid argument[s].");
                return;
            }

            // The command runs against the built provider, and Main returns without starting the
            // server.
            tokenAction(WebApp.Services);
            return;
        }
        
        {
            // Resolving these singletons forces them to be constructed before any request arrives.
            WebApp.Services.GetRequiredService<SettingsService>();
            WebApp.Services.GetRequiredService<RuntimeInformationService>();

            // The API Service must be retrieved before any call to WebApp.Run.
            var APIService = WebApp.Services.GetRequiredService<IAPIService>();
            APIService?.Init(WebApp, endpoints);
        }

        if (config.UseHttps)
        {
            WebApp.UseHttpsRedirection();
        }
    
        if (_ENABLE_WEB_CONTENT)
        {
            WebApp.UseStaticFiles();
            WebApp.UseRouting();

            // Authentication, authorization and the login endpoints exist only with HTTPS. This
            // matches App, which shows the Login gate only when UseHttps is set.
            if (config.UseHttps)
            {
                WebApp.UseAuthentication();
                WebApp.UseAuthorization();
                WebApp.MapLoginInternal();
            }

            WebApp.MapBlazorHub();
            // Unmatched paths fall back to the _Host page so that client-side routes reach Blazor.
            WebApp.MapFallbackToPage("/_Host");
        }
        else
        {
            WebApp.Map("/", () => string.Empty);
        }

        var webSocketOptions = new WebSocketOptions
        {
            KeepAliveInterval = TimeSpan.FromSeconds(30)
        };

        // The WebSocket middleware is added before the websocket and webhook services' Init calls.
        // Keep-alive pings are sent every 30 seconds.
        WebApp.UseWebSockets(webSocketOptions);
        {
            var wsService = WebApp.Services.GetRequiredService<IWebSocketService>()!;
            wsService.Init(WebApp);
            var hookService = WebApp.Services.GetRequiredService<IWebhookService>()!;
            hookService.Init(WebApp);
        }

        WebApp.Run();
    }

    /// <summary>
    /// Waits 5 seconds, then stops the application. Because it is async void, an exception from
    /// StopAsync does not reach any caller.
    /// </summary>
    private static async void Reset(WebApplication app)
    {
        await Task.Delay(5000);
        await app.StopAsync();
    }

    private static BridgeSettings GetConfig()
    {
        // Returns the same instance that was passed to the SettingsWrapper, after the wrapper has
        // been disposed.
        var bridgeSettings = new BridgeSettings();

        using var sw = new SettingsWrapper(null, bridgeSettings);
        return bridgeSettings;
    }

    private static Action<IServiceProvider>? TokenWizard(string[] args)
    {
        // Only the first argument is checked, by substring, in the order newkey, listkeys,
        // removekey. For example, "--newkey" matches, and an argument containing two command names
        // takes the first in this order.
        if (args.FirstOrDefault()?.Contains("newkey") ?? false)
        {
            // Each command refuses while the service is not stopped and returns null.
            if (IsServiceRunning())
            {
                Console.WriteLine("TORRALIX Bridge Service must be stopped before editing api keys.");
                return null;
            }

            Console.Write("Memo: ");
            var memo = Console.ReadLine();
            Console.Write("Days to expire: ");
            // A negative, non-numeric or empty answer returns null. An answer of 30 sets the
            // expiry to the current UTC time plus 30 days.
            if (!uint.TryParse(Console.ReadLine(), out var days))
                return null;

            return services =>
            {
                var tokenService = services.GetRequiredService<ITokenValidationService>();
                // A missing memo is stored as an empty string.
                var token = tokenService.GenerateToken(memo ?? "", DateTime.UtcNow.AddDays(days));
                Console.WriteLine($"ID: {token.Id}");
                Console.WriteLine($"Token: {token.Key}");
            };
        }
        if (args.FirstOrDefault()?.Contains("listkeys") ?? false)
        {
            if (IsServiceRunning())
            {
                Console.WriteLine("TORRALIX Bridge Service must be stopped before editing api keys.");
                return null;
            }

            return services =>
            {
                var tokenService = services.GetRequiredService<ITokenValidationService>();
                foreach (var token in tokenService.Tokens)
                {
                    // Prints the expiration in UTC as year.month.day hour.minute.second.
                    Console.WriteLine($"ID: {token.Id}; Memo: {token.Memo}; Expiration Date: {token.ExpirationDate.ToUniversalTime():yyyy.MM.dd HH.mm.ss UTC};");
                }
            };
        }
        if (args.FirstOrDefault()?.Contains("removekey") ?? false)
        {
            if (IsServiceRunning())
            {
                Console.WriteLine("TORRALIX Bridge Service must be stopped before editing api keys.");
                return null;
            }

            Console.Write("Key ID: ");
            // An empty or whitespace-only ID falls through to the final null.
            if (Console.ReadLine()?.Trim() is string key && !string.IsNullOrEmpty(key))
            {
                return services =>
                {
                    // Only a 24-character hexadecimal string is parsed. Anything else becomes
                    // ObjectId.Empty, which avoids a constructor exception and normally matches no
                    // token, so the not-found message is printed.
                    var objectId = key.Length == 24 && key.All(Uri.IsHexDigit) ? new ObjectId(key) : ObjectId.Empty;
                    var tokenService = services.GetRequiredService<ITokenValidationService>();
                    var token = tokenService.Tokens.FirstOrDefault(x => x.Id == objectId);
                    if (token is not null)
                    {
                        tokenService.TryRemoveToken(token);
                    }
                    else
                    {
                        Console.WriteLine("No key with ID: " + key + " exists.");
                    }
                };
            }
        }


        return null;
    }

    private static void ProcessCheck()
    {
        // The out flag is true when this call created the mutex, meaning no other process holds
        // it. The handle is closed at once, so the check only sees a holder at this moment.
        Mutex mutex = new Mutex(true, @"Global\TORRALIXBridge", out bool exists);

        if (exists)
        {
            mutex.Dispose();
            return;
        }

        mutex.Dispose();
        throw new Exception("TORRALIX Bridge Service cannot start while the TORRALIX Bridge app from TORRALIX Tools is running.");
    }


}

/// <summary>
/// Blazor root component. With HTTPS, routing sits inside CascadingAuthenticationState and an
/// AuthorizeView using the IsValidUser policy: authorized users get the router with
/// AuthorizeRouteView, and everyone else sees Login. Without HTTPS, a plain Router is used that
/// focuses the first h1 after navigation.
/// </summary>
public class App : Microsoft.AspNetCore.Components.ComponentBase
{
    [Microsoft.AspNetCore.Components.Inject]
    private BridgeSettings? ServiceConfig { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // ServiceConfig is the BridgeSettings singleton registered in Main, so this branch follows
        // the same UseHttps flag as the middleware setup.
        if (ServiceConfig!.UseHttps)
        {
        // The integer arguments are render-tree sequence numbers that the renderer uses for
        // diffing. Each must stay a fixed constant for its source position.
        builder.OpenComponent<Microsoft.AspNetCore.Components.Authorization.CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder2) => {
            builder2.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeView>(2);
            builder2.AddComponentParameter(3, "Policy", Policies.IsValidUser);
            builder2.AddAttribute(4, "Authorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (builder3) => {
                builder3.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(5);
                builder3.AddComponentParameter(6, "AppAssembly", typeof(App).Assembly);
                builder3.AddAttribute(7, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((routeData) => (builder4) => {
                    builder4.OpenComponent<Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(8);
                    builder4.AddComponentParameter(9, "RouteData", routeData);
                    builder4.AddComponentParameter(10, "DefaultLayout", typeof(Application.TORRALIX.Bridge.Service.Pages.MainLayout));
                    builder4.CloseComponent();
                }));
                builder3.AddAttribute(11, "NotFound", (Microsoft.AspNetCore.Components.RenderFragment)((builder4) => {
                    builder4.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(12);
                    builder4.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder5) => {
                        builder5.AddContent(14, "Not found");
                    }));
                    builder4.CloseComponent();
                    builder4.AddMarkupContent(15, "\r\n                        ");
                    builder4.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(16);
                    builder4.AddComponentParameter(17, "Layout", typeof(Application.TORRALIX.Bridge.Service.Pages.MainLayout));
                    builder4.AddAttribute(18, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder5) => {
                        builder5.AddMarkupContent(19, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
                    }));
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
            }));
            builder2.AddAttribute(20, "NotAuthorized", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (builder3) => {
                builder3.OpenComponent<Application.TORRALIX.Bridge.Service.Pages.Login>(21);
                builder3.CloseComponent();
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        }
        else
        {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.Router>(22);
        builder.AddComponentParameter(23, "AppAssembly", typeof(App).Assembly);
        builder.AddAttribute(24, "Found", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.RouteData>)((routeData) => (builder2) => {
            builder2.OpenComponent<Microsoft.AspNetCore.Components.RouteView>(25);
            builder2.AddComponentParameter(26, "RouteData", routeData);
            builder2.AddComponentParameter(27, "DefaultLayout", typeof(Application.TORRALIX.Bridge.Service.Pages.MainLayout));
            builder2.CloseComponent();
            builder2.AddMarkupContent(28, "\r\n            ");
            builder2.OpenComponent<Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(29);
            builder2.AddComponentParameter(30, "RouteData", routeData);
            builder2.AddComponentParameter(31, "Selector", "h1");
            builder2.CloseComponent();
        }));
        builder.AddAttribute(32, "NotFound", (Microsoft.AspNetCore.Components.RenderFragment)((builder2) => {
            builder2.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(33);
            builder2.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder3) => {
                builder3.AddContent(35, "Not found");
            }));
            builder2.CloseComponent();
            builder2.AddMarkupContent(36, "\r\n            ");
            builder2.OpenComponent<Microsoft.AspNetCore.Components.LayoutView>(37);
            builder2.AddComponentParameter(38, "Layout", typeof(Application.TORRALIX.Bridge.Service.Pages.MainLayout));
            builder2.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((builder3) => {
                builder3.AddMarkupContent(40, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
            }));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        }
    }
}

public class _Imports
{
    protected void Execute()
    {
    }
}
}
#pragma warning restore IDE1006 // Naming Styles
