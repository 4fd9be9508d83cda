/*
 * Names a required type on a class; the Type is stored as passed, with no check that it is a
 * component or non-null.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class RequireBaseComponentAttribute : PropertyAttribute
    {
        public Type RequiredType { get; }

        public RequireBaseComponentAttribute(Type type)
        {
            RequiredType = type;
        }
    }
}
