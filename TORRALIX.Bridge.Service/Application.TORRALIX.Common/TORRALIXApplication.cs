using Microsoft.AspNetCore.Builder;

namespace Application.TORRALIX.Common;

/// <summary>The web application of the service: <see cref="Bridge.Service.Program.Main"/> configures <see cref="_HostBuilder"/>, then builds it.</summary>
public static class TORRALIXApplication
{
    /// <summary>The builder of the application, rooted in the program's own folder (where a Windows service runs too).</summary>
    public static WebApplicationBuilder _HostBuilder { get; } = WebApplication.CreateBuilder(new WebApplicationOptions
    {
        ContentRootPath = AppContext.BaseDirectory
    });

    public static WebApplication Build()
    {
        return _HostBuilder.Build();
    }
}
