using System;

namespace Application.TORRALIX.Common
{
    public static class ApplicationSettingsService
    {
        /// <summary>
        /// The folder settings files are read from and written to: the program's own folder.
        /// </summary>
        public static readonly string _FULL_PATH = AppContext.BaseDirectory;
    }
}
