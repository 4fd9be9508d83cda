/*
 * A data-free field marker that may be applied repeatedly to one field and is inherited by
 * subclasses.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class LockableAttribute : PropertyAttribute { }
}
