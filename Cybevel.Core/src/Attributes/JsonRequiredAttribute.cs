/*
 * Marks a property that must appear in the JSON before JSONObjectConverter tries its type, unless
 * the class has JsonDisallowUnmapped.
 */
using System;

namespace Cybevel.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class JsonRequiredAttribute : Attribute
    {
    }
}
