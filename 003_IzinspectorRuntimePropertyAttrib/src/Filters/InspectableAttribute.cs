/*
 * Marks a field with a read-only flag; omitting the argument sets IsReadOnly to true, so only
 * Inspectable(false) sets it to false.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class InspectableAttribute : Attribute
    {
        public bool IsReadOnly { get; }

        public InspectableAttribute(bool isReadOnly = true)
        {
            IsReadOnly = isReadOnly;
        }
    }
}
