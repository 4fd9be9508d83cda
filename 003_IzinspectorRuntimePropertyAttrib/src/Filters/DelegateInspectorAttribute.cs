/*
 * A field marker with no data, based on plain Attribute rather than PropertyAttribute.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class DelegateInspectorAttribute : Attribute { }
}
