/*
 * Attaches a group name string to a field, stored exactly as passed with no trimming or null
 * check; fields in ExampleBehaviour share the name "Group".
 */
using System;
using UnityEngine;

namespace Izinspector.Runtime.PropertyAttributes.Filters
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public sealed class GroupAttribute : Attribute
    {
        public string GroupName { get; }

        public GroupAttribute(string groupName)
        {
            GroupName = groupName;
        }
    }
}
