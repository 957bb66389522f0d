/*
 * Decides whether an AntagonistType counts as an articulator by the prefix "Articulator" in its
 * name; values of zero or below are unknown parameters whose name is first sought in a
 * lock-guarded static map, falling back to the enum's own name.
 */
namespace dorlaNia.Model
{
    using System.Collections.Generic;

    public static class AntagonistTypeExtensionMethods
    {
        public static bool IsArticulatorType(this AntagonistType t)
        {
            if (IsUnknownArticulator(t))
                return true;
            string name = t.ToString();
            if (name.StartsWith("Articulator"))
                return true;
            return false;
        }

        public static bool IsUnkownParameter(this AntagonistType Type)
        {
            return ((int)Type) <= 0;
        }

        public static bool IsUnknownArticulator(this AntagonistType Type)
        {
            // Positive values return false even when named with the prefix; IsArticulatorType
            // covers those.
            if (!IsUnkownParameter(Type))
                return false;
            string name = GetOriginalUnknownParameterName(Type);
            return name.StartsWith("Articulator");
        }

        private static Dictionary<AntagonistType, string> UnknownParameterAfterDeserializationMapInverse = new Dictionary<AntagonistType, string>();

        public static string GetOriginalUnknownParameterName(this AntagonistType Type)
        {
            // The static map is shared, so lookups hold its lock; the enum-name fallback runs
            // after the lock is released.
            lock (UnknownParameterAfterDeserializationMapInverse)
            {
                string name;
                if (UnknownParameterAfterDeserializationMapInverse.TryGetValue(Type, out name))
                    return name;
            }
            return Type.ToString();
        }

    }
}
