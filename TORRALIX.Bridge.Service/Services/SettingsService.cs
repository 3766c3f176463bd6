using Application.TORRALIX.Bridge.Common.Data;
using Application.TORRALIX.Common;

namespace Application.TORRALIX.Bridge.Service.Services;

/// <summary>Saves the <see cref="BridgeSettings"/> to service_settings.json whenever they report a change.</summary>
public sealed class SettingsService : IDisposable
{
    private readonly SettingsWrapper m_settingsWrapper;
    private readonly IDisposable m_subscription;

    public SettingsService(BridgeSettings settings, ILogger<SettingsService> logger)
    {
        m_settingsWrapper = new SettingsWrapper(logger, settings);
        // Every change causes its own save; nothing batches them.
        m_subscription = settings.Changed.Subscribe(_ => m_settingsWrapper.SaveSettings());
    }

    public void Dispose()
    {
        // Unsubscribed first, so no save runs on a disposed wrapper.
        m_subscription.Dispose();
        m_settingsWrapper.Dispose();
    }
}
