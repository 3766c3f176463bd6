/*
 * Attaches a string to enum members or types and reads it back by reflection. The enum overloads
 * look up the member's field by name. A value with no named member, such as a combination of
 * flags, gives null from GetValue and false from HasAttribute. A named member without the
 * attribute gives an empty string. The object overload reads the attribute from the object's
 * runtime type, not from its members.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Application.TORRALIX.Common
{
    [AttributeUsage(AttributeTargets.All)]
    public class StringAttribute : Attribute
    {
        public readonly string Value;

        public StringAttribute(string value)
        {
            Value = value;
        }

        public static string GetValue<T>(Enum value) where T : StringAttribute
        {
            var type = value.GetType();
            var memberName = Enum.GetName(type, value);

            if (string.IsNullOrEmpty(memberName))
            {
                // Returning null here rather than empty lets callers tell an unnamed value from a
                // member that simply lacks the attribute.
                return null;
            }

            var attribute = type.GetField(memberName)?.GetCustomAttributes(false).OfType<T>().SingleOrDefault();

            if (attribute == null)
            {
                return string.Empty;
            }

            return attribute.Value;
        }

        public static bool HasAttribute<T>(Enum value) where T : StringAttribute
        {
            var type = value.GetType();
            var memberName = Enum.GetName(type, value);

            if (string.IsNullOrEmpty(memberName))
            {
                return false;
            }

            var attribute = type.GetField(memberName)?.GetCustomAttributes(false).OfType<T>().SingleOrDefault();

            return attribute != null;
        }

        public static string GetValue<T>(object obj) where T : StringAttribute
        {
            // Returns an empty string if the attribute is missing
            var type = obj.GetType();
            var attrib = type.GetCustomAttributes(false).OfType<T>().SingleOrDefault();
            return attrib != null ? attrib.Value : string.Empty;
        }
    }
}
