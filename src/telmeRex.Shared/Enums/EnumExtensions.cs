/*
 * Returns the text of an enum value's Description attribute. When there is no such attribute, it
 * falls back to ToString(): the member name, or the number for a value that matches no named
 * member, since GetField then finds nothing.
 */
using System.ComponentModel;
using System.Reflection;

namespace telmeRex.Shared.Enums;

public static class EnumExtensions
{
    public static string GetEnumDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
