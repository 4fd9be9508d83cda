using System;
using UnityEngine;

/// <summary>
/// Marker attributes with no data; any effect depends on a property drawer reading them.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute {}

public class EditorOnlyAttribute : PropertyAttribute {}

/// <summary>
/// Attribute to show enum as string label
/// </summary>
public class StringAsEnumAttribute : PropertyAttribute
{
    public string[] DisplayNames { get; private set; }
    
    /// <summary>
    /// Labels are kept in the order given, so the index of a label is its position in the
    /// arguments.
    /// </summary>
    public StringAsEnumAttribute(params string[] displayNames)
    {
        DisplayNames = displayNames;
    }
}
