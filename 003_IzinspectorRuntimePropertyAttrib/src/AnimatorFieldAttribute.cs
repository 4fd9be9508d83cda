/*
 * Tags fields with an optional animator parameter type; the parameterless constructor leaves Type
 * null, so a reader can tell that no type was given.
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class AnimatorFieldAttribute : PropertyAttribute
    {
        public AnimatorControllerParameterType? Type { get; }

        public AnimatorFieldAttribute() { }

        public AnimatorFieldAttribute(AnimatorControllerParameterType type)
        {
            Type = type;
        }
    }
}
