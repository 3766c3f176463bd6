namespace Application.TORRALIX.Common
{
    /// <summary>
    /// Base of every settings class that <see cref="SettingsWrapper"/> reads and writes.
    /// </summary>
    public abstract class ApplicationSettings : ReactiveObjectBase
    {
        /// <summary>
        /// The name of the file in <see cref="ApplicationSettingsService._FULL_PATH"/> that holds these settings.
        /// </summary>
        public abstract string GetSettingsFileName();
    }
}
