/*
 * Marks a class that JSONObjectConverter tries only when the JSON property names match the class's
 * exactly.
 */
using System;

namespace Cybevel.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class JsonDisallowUnmappedAttribute : Attribute
    {
    }
}
