/*
 * A data-free field marker; its PropertyAttribute base lets a matching property drawer pick it up.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class ReadOnlyAttribute : PropertyAttribute { }
}
