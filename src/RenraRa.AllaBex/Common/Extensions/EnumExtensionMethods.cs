/*
 * Turns an enum value into display text: the DescriptionAttribute text on its declared member if
 * there is one, otherwise the member name.
 */
using System;
using System.ComponentModel;

namespace RenraRa.AllaBex.Common.Extensions
{
    public static class EnumExtensionMethods
    {
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            // Enum.GetName returns null when the value matches no single declared member, such as
            // a combined flags value, so the method then returns null.
            var name = Enum.GetName(type, value);
            if (name != null)
            {
                var field = type.GetField(name);
                if (field != null)
                {
                    if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attr)
                    {
                        return attr.Description;
                    }

                    return name;
                }
            }

            return null;
        }

    }
}
