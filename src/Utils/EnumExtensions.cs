using System.ComponentModel;
using System.Reflection;

namespace zenneDex.Utils
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The Description attribute of an enum member, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
