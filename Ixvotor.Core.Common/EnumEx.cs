using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Enum helpers that know the [AliasName] texts of enum members.
    /// </summary>
    public static class EnumEx
    {
        /// <summary>
        /// Every declared value once (members that alias one value give it once).
        /// </summary>
        public static IEnumerable<T> GetAll<T>() where T : struct, Enum
        {
            return Enum.GetValues<T>().Distinct();
        }

        /// <summary>
        /// T must be an enum type; generic callers may pass a type parameter constrained only to
        /// struct.
        /// </summary>
        public static T Parse<T>(string value, bool ignoreCase) where T : struct
        {
            return (T)Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// Reads a member name first, then an [AliasName] text (the Default one when several
        /// members carry the text), then what Enum.Parse reads (numbers, "A, B" for flags).
        /// Text that none of these read throws as Enum.Parse does.
        /// </summary>
        public static object Parse(Type enumType, string value, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var text = value?.Trim();
            var fields = enumType.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var field in fields)
            {
                if (string.Equals(field.Name, text, comparison))
                {
                    return field.GetValue(null);
                }
            }

            FieldInfo aliasField = null;
            foreach (var field in fields)
            {
                foreach (var alias in field.GetCustomAttributes<AliasNameAttribute>())
                {
                    if (!string.Equals(alias.Name, text, comparison))
                    {
                        continue;
                    }
                    if (alias.Default)
                    {
                        return field.GetValue(null);
                    }
                    aliasField ??= field;
                }
            }
            if (aliasField != null)
            {
                return aliasField.GetValue(null);
            }
            return Enum.Parse(enumType, value, ignoreCase);
        }

        /// <summary>
        /// The first declared member name for the value (not one of its aliases; names joined by
        /// ", " for a combination of flags), which Parse reads back.
        /// </summary>
        public static string Format(Type enumType, object value)
        {
            var field = enumType.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(t => Equals(t.GetValue(null), value));
            return field?.Name ?? Enum.Format(enumType, value, "G");
        }

        /// <summary>
        /// <see cref="Format(Type, object)"/> of an enum value: where an enum has aliases,
        /// ToString may print any of the names.
        /// </summary>
        public static string Format(this Enum value)
        {
            return Format(value.GetType(), value);
        }

        /// <summary>
        /// Parse&lt;T&gt; without regard to case.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct, Enum
        {
            return Parse<T>(value, true);
        }
    }
}
