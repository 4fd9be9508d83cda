/*
 * A plain method attribute carrying nothing, so code must find it through reflection.
 */
using System;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public sealed class AnimationEventAttribute : Attribute { }
}
