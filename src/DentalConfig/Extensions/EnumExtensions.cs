using System.ComponentModel;

namespace DentalConfig.Extensions
{
    /// <summary>
    /// Class containing enum extensions
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Retrieve an enum's Description attribute string representation
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            // GetField returns null when the value matches no single declared member, such as
            // combined flags or undefined numbers, so ToString is the fallback.
            var attributeArray = value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributeArray != null && attributeArray.Any())
            {
                return attributeArray.First().Description;
            }
            return value.ToString();
        }
    }
}
