/*
 * A marker with no data for fields, repeatable and inherited by subclasses.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class RuntimeFieldAttribute : PropertyAttribute { }
}
