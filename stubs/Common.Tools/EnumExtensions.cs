// Stand-in for the common tools library (Sage.PL.Common.Tools): an enum value's [Description] text.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Sage.PL.Common.Tools
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            string name = value.ToString();
            return value.GetType().GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }
    }
}
