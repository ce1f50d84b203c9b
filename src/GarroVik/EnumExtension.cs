using System;
using System.ComponentModel;
using System.Reflection;

namespace GarroVik
{
    public static class EnumExtension
    {
        /// <summary>
        /// The value's [Description] text, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
