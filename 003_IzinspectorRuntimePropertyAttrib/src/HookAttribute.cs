using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    /// <summary>
    /// MethodName is the method of the same class that runs after the field's value changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class HookAttribute : PropertyAttribute
    {
        public string MethodName { get; }

        public HookAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }
}
