using System;

namespace Application.TORRALIX.Common.Attributes
{
    /// <summary>
    /// Settings that <see cref="SettingsWrapper"/> writes but never loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class WriteOnlySettingsAttribute : Attribute { }

    /// <summary>
    /// Settings that <see cref="SettingsWrapper"/> loads but never saves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ReadOnlySettingsAttribute : Attribute { }
}
