/*
 * Marker attribute for properties, allowed at most once on each property, with no data.
 */
using System;

namespace Application.TORRALIX.Common
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class DoNotBindAttribute : Attribute { }
}
