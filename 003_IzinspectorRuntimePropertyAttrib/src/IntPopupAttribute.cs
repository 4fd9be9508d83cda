/*
 * Holds ints given as params; IntPopup(0, 1, 2) stores {0, 1, 2}, and calling it with no arguments
 * stores an empty array.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class IntPopupAttribute : PropertyAttribute
    {
        public int[] Values { get; }

        public IntPopupAttribute(params int[] values)
        {
            Values = values;
        }
    }
}
