/*
 * Returns the text of the DescriptionAttribute on an enum member's field, or the member name when
 * there is none, or null when the value matches no named member.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class EnumExtensionMethods
    {
        public static string GetDescription(this Enum value)
        {
            Type type = value.GetType();
            string name = Enum.GetName(type, value);     

            FieldInfo getField() => type.GetField(name);

            return name != null && getField() is FieldInfo field ? field.GetCustomAttribute(typeof(DescriptionAttribute)) is DescriptionAttribute attribute ? attribute.Description : name : null;
        }
    }
}
