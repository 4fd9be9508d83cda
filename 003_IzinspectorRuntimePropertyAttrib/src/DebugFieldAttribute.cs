/*
 * A field marker that carries no data; its PropertyAttribute base lets a Unity property drawer
 * target it.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class DebugFieldAttribute : PropertyAttribute { }
}
