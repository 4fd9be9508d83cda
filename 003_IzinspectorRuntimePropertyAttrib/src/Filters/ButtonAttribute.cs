/*
 * Stores a label string for a method; as a plain Attribute it is read through reflection rather
 * than by property drawers.
 */
using System;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public sealed class ButtonAttribute : Attribute
    {
        public string Label { get; }

        public ButtonAttribute(string label)
        {
            Label = label;
        }
    }
}
