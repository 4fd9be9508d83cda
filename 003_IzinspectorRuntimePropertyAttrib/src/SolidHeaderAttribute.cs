/*
 * Stores a header label string for a field as passed; it may be repeated and is inherited by
 * subclasses.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class SolidHeaderAttribute : PropertyAttribute
    {
        public string Label { get; }

        public SolidHeaderAttribute(string label)
        {
            Label = label;
        }
    }
}
