using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Allows the definition of levels in which this property is available.
    /// If the user is defining it in other levels it will not be possible 
    /// to set values for this property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OnlyDefineInLevelAttribute : Attribute
    {
        /// <summary>
        /// Allows the definition of levels in which this property is available.
        /// If the user is defining it in other levels it will not be possible 
        /// to set values for this property
        /// 
        /// *) Only possible for properties
        /// </summary>
        public OnlyDefineInLevelAttribute(params int[] levels)
        {
            // An empty params call passes an empty array rather than null, so both cases are
            // rejected. Every instance therefore holds at least one level, which
            // RenamingAttribute.Level relies on when it reads the first entry.
            if (levels == null || levels.Length == 0)
            {
                throw new Exception("The list of levels for the attribute OnlyDefineInLevel is empty");
            }
            // Duplicate levels are kept. They do not change the result of IsDefinableInLevel.
            _levels = levels.ToList();
        }

        /// <summary>
        /// Holds information about which level can be defined
        /// </summary>
        protected List<int> _levels;

        /// <summary>
        /// Checks if the level given as parameter can be defined
        /// </summary>
        /// <param name="level">Level information to which check should be performed</param>
        /// <returns>TRUE if the level can be defined, FALSE if not</returns>
        public bool IsDefinableInLevel(int level)
        {
            // The null check covers derived classes that reassign the protected list.
            return (_levels != null && _levels.Contains(level));
        }
    }
}
