using System;

namespace Cybevel.Core.Converters
{
    /// <summary>
    /// Provides a way to convert strings to a target enum and back.
    /// </summary>
    /// <typeparam name="T">The target enum.</typeparam>
    public interface IEnumConverter<T> where T : Enum
    {
        /// <summary>
        /// Convert from an enum to a display string. Returns a localization based on the current culture with a translation key
        /// of type <typeparamref name="T"/> and <paramref name="value"/>.
        ///
        /// Throws an exception when no translation key is found.
        /// </summary>
        /// <param name="value">The target enum value.</param>
        /// <returns>The display string.</returns>
        string ToString(T value);

        /// <summary>
        /// Convert from a display string to an enum value of type <typeparamref name="T"/>.
        /// </summary>
        /// <param name="value">The display string value.</param>
        /// <returns>The enum value.</returns>
        T ToEnum(string value);
    }
}
