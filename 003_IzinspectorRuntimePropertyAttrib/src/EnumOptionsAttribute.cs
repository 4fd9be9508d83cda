using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    /// <summary>
    /// Shows the field as a popup of the given text options; Label, when given, replaces the
    /// field's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class EnumOptionsAttribute : PropertyAttribute
    {
        public string[] Options { get; }
        public string Label { get; }

        public EnumOptionsAttribute(params string[] options)
        {
            Options = options;
        }

        public EnumOptionsAttribute(string[] options, string label)
        {
            Options = options;
            Label = label;
        }
    }
}
