/*
 * Declares a two-way conversion between values of enum T and strings.
 */
using System;

namespace Cybevel.Hardware.Converters
{
    internal interface IEnumConverter<T> where T : Enum
    {
        string ToString(T value);
        T ToEnum(string value);
    }
}
