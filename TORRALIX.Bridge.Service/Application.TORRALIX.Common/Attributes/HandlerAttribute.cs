using System;

namespace Application.TORRALIX.Common.Attributes
{
    /// <summary>
    /// Names the method that <see cref="ReactiveObjectBase"/> builds the marked command from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class HandlerAttribute : Attribute
    {
        public string MethodName { get; }

        public HandlerAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }
}
