/*
 * An empty field marker, allowed only once per field.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : PropertyAttribute
    {
        
    }
}
