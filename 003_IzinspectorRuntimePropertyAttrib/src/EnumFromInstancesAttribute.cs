/*
 * A field marker that carries no data and may be applied several times to one field.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class EnumFromInstancesAttribute : PropertyAttribute { }
}
