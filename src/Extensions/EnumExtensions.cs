/*
 * Turns enum values into readable text: each method finds the field named by the value, reads an
 * attribute's description from it, and falls back to the name when none is found.
 */
namespace Lorvevia.Core.Extensions;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

public static class EnumExtensions
{
    /// <summary>
    /// this method to get the associated description of an enum value.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="enumValue"></param>
    /// <returns></returns>
    public static string GetDescription<T>(this T enumValue) where T : struct, IConvertible
    {
        // The constraint also admits non-enum structs such as int, so they get null here.
        if (!typeof(T).IsEnum)
            return null;

        var description = enumValue.ToString();
        // Values without a single named member, such as undefined numbers or combined flags, have
        // no matching field and return their ToString text.
        var fieldInfo = enumValue.GetType().GetField(enumValue.ToString() ?? throw new InvalidOperationException());

        if (fieldInfo == null)
            return description;

        var attrs = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
        if (attrs.Length > 0)
            description = ((DescriptionAttribute)attrs[0]).Description;

        return description;
    }

    /// <summary>
    /// this method to get display description.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string GetDisplayDescription(this Enum value)
    {
        var enumType = value.GetType();
        var enumName = Enum.GetName(enumType, value);

        // Enum.GetName returns null for undefined values, so a value cast from an unnamed number
        // returns its number text.
        if (enumName == null)
            return value.ToString();

        var fieldInfo = enumType.GetField(enumName);

        if (fieldInfo == null)
            return enumName;

        var attribute = fieldInfo.GetCustomAttribute<DisplayAttribute>();

        // Only the Display attribute's Description is used; its Name is ignored.
        return attribute?.Description ?? enumName;
    }
}
