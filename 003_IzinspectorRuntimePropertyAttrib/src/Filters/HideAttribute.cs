/*
 * Declares no AttributeUsage, so the defaults apply: any target, at most once per element.
 */
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    public class HideAttribute : PropertyAttribute
    {
        
    }
}
