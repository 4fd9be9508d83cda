/*
 * An empty field marker; deriving from PropertyAttribute lets Unity match it to a property drawer.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class DesignTimeFieldAttribute : PropertyAttribute { }
}
