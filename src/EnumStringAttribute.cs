/*
 * A PropertyAttribute that records an enum type and that enum's member names when it is
 * constructed. Passing a type that is not an enum leaves both values null.
 */
using System;
using UnityEngine;

public class EnumStringAttribute : PropertyAttribute
{

    string[] stringArray;
    Type enumType;
    public EnumStringAttribute(Type type)
    {
        if (!type.IsEnum)
        {
            return;
        }
        enumType = type;
        stringArray = Enum.GetNames(enumType);
    }

    public string[] StringArray
    {
        get { return stringArray; }
    }

    public Type EnumType
    {
        get { return enumType; }
    }
}
