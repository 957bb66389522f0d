using System;
using System.Linq;


namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Special attributes below inherit from this attribute
    /// as this allows access to the xml element names used
    /// for renaming in WriteAsXml() and ReadFromXml().
    /// 
    /// If the property name itself is sufficient, the sub-attributes
    /// may be simply removed, though I think this is the better
    /// way and the drawback is not so terrible: For developers
    /// it means that the source code attributes and XML element names
    /// have to match exactly, but this helps to avoid loads and
    /// loads of confusion.
    /// </summary>
    public abstract class RenamingAttribute : OnlyDefineInLevelAttribute
    {
        /// <summary>
        /// The constructor of the RenamingAttribute requires
        /// a level confining (multiple contraints are JUST NOT working)
        /// and the name to use.
        /// </summary>
        /// <param name="level">
        /// See OnlyDefineInLevelAttribute, but in opposite
        /// to this attribute one level is required
        /// </param>
        /// <param name="xmlStringToRename">
        /// The XML element name used for serialization
        /// </param>
        public RenamingAttribute(int level, string xmlStringToRename) : base(level)
        {
            // The name is stored unchecked. Each subclass passes a fixed element name,
            // "DisplayInformation" or "Keyword", and that name must match the XML element used
            // when writing and reading. The single level passed to the base constructor means the
            // level list always has exactly one entry. This is why Level can read index zero, and
            // why IsDefinableInLevel is true for that one level only.
            XmlStringToRename = xmlStringToRename;
        }

        /// <summary>
        /// Get the XML string to use for element naming
        /// </summary>
        public string XmlStringToRename { get; private set; }

        /// <summary>
        /// Returns the Level defined for this attribute (it's just one)
        /// </summary>
        public int Level { get { return _levels[0]; } }
    }

    /// <summary>
    /// Atribute used within WriteAsXml() to write the attribute
    /// conncted to the DisplayInformation property as an element
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayInformationAttribute : RenamingAttribute
    {
        /// <summary>
        /// The constructor of DisplayInformationAttribute
        /// requires the level and then uses the renaming
        /// to DisplayInformation
        /// </summary>
        /// <param name="level">
        /// See OnlyDefineInLevelAttribute, but in opposite
        /// to this attribute one level is required
        /// </param>
        public DisplayInformationAttribute(int level) : base(level, "DisplayInformation") { }
    }

    /// <summary>
    /// Atribute used within WriteAsXml() to write the attribute
    /// conncted to the Keyword property as an element.
    /// If the CanBeDefined property is set, the Keyword cannot be set
    /// and is instead determined by using the Template string and existing Keywords.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeywordAttribute : RenamingAttribute
    {
        /// <summary>
        /// The constructor of KeywordAttribute
        /// requires the level and then uses the renaming
        /// to Keyword
        /// </summary>
        /// <param name="level">
        /// See OnlyDefineInLevelAttribute, but in opposite
        /// to this attribute one level is required
        /// </param>
        /// <param name="canBeDefinedFreely">
        ///     Defines if the keyword can be freely defined in an AutoKeywordTemplate scenario
        ///     (set this property to false, as the keyword will then be defined by the keyword template).
        ///     Default is TRUE, which means the keyword can be freely defined.
        /// </param>
        public KeywordAttribute(int level, bool canBeDefinedFreely = true) : base(level, "Keyword")
        {
            // The attribute only records the flag. Any rule that derives the keyword from a
            // template is applied where the flag is read. With the default of true, a keyword
            // property with no second argument can be set freely, within its one permitted level.
            CanBeDefinedFreely = canBeDefinedFreely;
        }

        /// <summary>
        /// Defines if the keyword can be freely defined in an AutoKeywordTemplate scenario
        /// (set this property to false, as the keyword will then be defined by the keyword template).
        /// Default is TRUE, which means the keyword can be freely defined.
        /// </summary>
        public bool CanBeDefinedFreely { get; private set; }
    }
}
