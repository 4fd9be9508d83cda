/*
 * Stores a placeholder label string for a field, kept exactly as passed with no null check.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class PlaceholderAttribute : PropertyAttribute
    {
        public string Label { get; }

        public PlaceholderAttribute(string label)
        {
            Label = label;
        }
    }
}
