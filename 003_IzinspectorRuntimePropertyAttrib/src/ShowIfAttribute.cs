using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes
{
    /// <summary>
    /// The field is shown only while the member named MemberName equals Value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class ShowIfAttribute : PropertyAttribute
    {
        public string MemberName { get; }
        public object Value { get; }

        public ShowIfAttribute(string memberName, object value)
        {
            MemberName = memberName;
            Value = value;
        }
    }
}
