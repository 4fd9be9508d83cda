/*
 * A data-free field marker that may be applied repeatedly to one field.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class TagAttribute : PropertyAttribute
    {
        
    }
}
