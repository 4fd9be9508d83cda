/*
 * Stores a base type and a naming flag for a field; UseQualifiedName is false when omitted, and
 * BaseType is kept as passed, including null.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public sealed class TypeNameAttribute : PropertyAttribute
    {
        public Type BaseType { get; }
        public bool UseQualifiedName { get; }

        public TypeNameAttribute(Type baseType, bool useQualifiedName = false)
        {
            BaseType = baseType;
            UseQualifiedName = useQualifiedName;
        }
    }
}
