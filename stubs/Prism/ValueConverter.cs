// Stand-in for Prism (shared helper for command parameters and dialog parameters), written for
// the POS program.
using System;
using System.Globalization;

namespace Prism
{
    /// <summary>
    /// Turns a loosely typed value into T: a T is returned as it is, null becomes default(T), and
    /// other convertible values (for example the string "3" for an int) go through
    /// Convert.ChangeType with the invariant culture.
    /// </summary>
    internal static class ValueConverter
    {
        public static T To<T>(object value)
        {
            if (value is T typed)
                return typed;
            if (value == null)
                return default;

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)(value is string text ? Enum.Parse(target, text, true) : Enum.ToObject(target, value));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);

            throw new InvalidCastException($"A value of type {value.GetType()} cannot be used as {typeof(T)}.");
        }
    }
}
