using DentalConfig;
using welnodor;
using dorlaNia.Configuration.Model;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;


namespace dorlaNia.Model
{

    /// <summary>
    /// Represents scanning work data. Contains all teeth to scan in one project.
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class Treatment : ICloneable
    {
        /// <summary>
        /// This field is not serialized directly; it is written and read through
        /// AntagonistTypeForXmlDeserialization under the element name "AntagonistType".
        /// </summary>
        [XmlIgnore]
        public AntagonistType AntagonistType;

        /// <summary>
        /// List of tooth work data objects which are the basics for scanning a teeth object
        /// </summary>
        public List<Tooth> Teeth { get; set; }

        /// <summary>
        /// This holds the raw string from the XML; while it is set and AntagonistType still holds
        /// the value read from it (_AntagonistTypeFromXml), the getter returns it in preference to the enum.
        /// </summary>
        string _AntagonistTypeForXmlDeserialization = null;
        AntagonistType _AntagonistTypeFromXml;

        /// <summary>
        /// Gets the name of the project this work belongs to (if <see cref="Treatment.FullFileName"/> is set).
        /// </summary>
        public string ProjectName
        {
            get
            {
                if (String.IsNullOrEmpty(this.FullFileName))
                {
                    return "";
                }
                return Path.GetFileNameWithoutExtension(this.FullFileName);
            }
        }

        public string ProjectFileName
        {
            get
            {
                if (String.IsNullOrEmpty(this.FullFileName))
                {
                    return "";
                }
                return Path.GetFileName(this.FullFileName);
            }
        }

        /// <summary>
        /// Gets or sets the full filename of the project this work is stored in.
        /// </summary>
        public string FullFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Coomn accessor to a single tooth definition by it's number.
        /// </summary>
        /// <param name="toothId"></param>
        /// <returns>the tooth definition or <i>null</i> if the tooth is not in this treatment.</returns>
        public Tooth this[int toothId]
        {
            get
            {
                if (Teeth == null)
                {
                    return null;
                }
                // If the number occurs more than once, the first match in the current list order
                // wins.
                return Teeth.FirstOrDefault(t => t.Number == toothId);
            }
        }

        /// <summary>
        /// Gets the directory of the project this work is located in, if <see cref="Treatment.FullFileName"/> is set.
        /// </summary>
        public string ProjectPath
        {
            get
            {
                if (String.IsNullOrEmpty(this.FullFileName))
                {
                    return "";
                }
                return Path.GetDirectoryName(this.FullFileName);
            }
        }

        [XmlElement("AntagonistType")]
        public string AntagonistTypeForXmlDeserialization
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(this._AntagonistTypeForXmlDeserialization) && this.AntagonistType == this._AntagonistTypeFromXml)
                {
                    return this._AntagonistTypeForXmlDeserialization;
                }
                // The raw text from the file takes precedence over the enum on write until the enum
                // is changed, so a value that could not be mapped is written back unchanged rather than being lost.
                return this.AntagonistType.ToString();
            }
            set
            {
                this._AntagonistTypeForXmlDeserialization = value;

                // for the case we find old settings files
                if (this._AntagonistTypeForXmlDeserialization != null && this._AntagonistTypeForXmlDeserialization.Contains('='))
                {
                    // Only the part before the first '=' is kept. For example, "Articulator=xyz"
                    // becomes "Articulator", which then takes the prefix mapping below.
                    this._AntagonistTypeForXmlDeserialization = this._AntagonistTypeForXmlDeserialization.Split('=')[0];
                }

                // now convert the possibly old settings file where the antagonist is determinable
                if (!Enum.TryParse<AntagonistType>(this._AntagonistTypeForXmlDeserialization, out this.AntagonistType))
                {
                    // TryParse leaves the out field at its default on failure, so it is reset to
                    // Undefined explicitly before the prefix matching.
                    this.AntagonistType = AntagonistType.Undefined;
                    // do not warn, old type needs to be converted so no warning here

                    if (!String.IsNullOrWhiteSpace(this._AntagonistTypeForXmlDeserialization))
                    {
                        // parse old ones only when Antagonist Type is not correctly converted
                        if (this._AntagonistTypeForXmlDeserialization.StartsWith("Articulator"))
                        {
                            this.AntagonistType = AntagonistType.ArticulatorUndefined;
                        }
                        else if (this._AntagonistTypeForXmlDeserialization.StartsWith("RegisteredJaw"))
                        {
                            this.AntagonistType = AntagonistType.RegisteredJaws;
                        }
                        else if (this._AntagonistTypeForXmlDeserialization.StartsWith("DigitalImpressionScan"))
                        {
                            this.AntagonistType = AntagonistType.DigitalImpressionScan;
                        }
                    }

                    // An error is reported only when neither the exact parse nor any prefix
                    // matched. A null or whitespace value also reaches this point, because
                    // TryParse fails on it.
                    if (this.AntagonistType == AntagonistType.Undefined) // if it is still not un AntagonistType
                    {
                        DentalConfig.ErrorReporting.HandleException(new System.Exception("Unknown AntagonistType=" + this._AntagonistTypeForXmlDeserialization));
                    }
                }
                this._AntagonistTypeFromXml = this.AntagonistType;
            }
        }


        #region Public Methods

        public List<ToothBlock> GetToothBlocks()
        {
            List<ToothBlock> BlockList = new List<ToothBlock>();

            // Sorting by the extended tooth number puts neighbouring teeth next to each other,
            // which the gap check below depends on. The sort changes the order of Teeth itself, so
            // callers see the list reordered afterwards.
            this.Teeth.Sort((Tooth t1, Tooth t2) => { return ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number)); });
            // The first block is added before the loop, so an empty Teeth still returns one empty
            // block rather than an empty list. A null Teeth throws here.
            ToothBlock WorkingBlock = new ToothBlock();
            BlockList.Add(WorkingBlock);
            int prevToothNo = 0;

            for (int i = 0; i < this.Teeth.Count; i++)
            {
                Tooth tw = this.Teeth[i];

                if (i == 0)
                {
                    WorkingBlock.AddTooth(tw);
                }
                else
                {
                    // prevToothNo holds the number of the tooth handled just before, so each tooth
                    // is compared only with its direct predecessor in sorted order. For example,
                    // teeth 11, 12 and 14 give two blocks, {11, 12} and {14}, if 12 and 14 are not
                    // neighbours.
                    if (!ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(prevToothNo, tw.Number))
                    {
                        // create new block if there is a gap and the given tooth belongs
                        // to the new block
                        WorkingBlock = new ToothBlock();
                        BlockList.Add(WorkingBlock);
                    }
                    WorkingBlock.AddTooth(tw);
                }
                // This is set after the block decision so that the next iteration compares against
                // this tooth.
                prevToothNo = tw.Number;
            }

            return BlockList;
        }
        public bool AnyToothInUpperJaw
        {
            get
            {
                // Any tooth that is not upper jaw counts as lower jaw, so the two jaw sets
                // together always cover all teeth.
                return Teeth.Count(t => ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)) > 0;
            }
        }

        public bool AnyToothInLowerJaw
        {
            get
            {
                return Teeth.Count(t => !ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)) > 0;
            }
        }

        /// <summary>
        /// Returns true if this work contains teeth in the upper and the lower jaw.
        /// </summary>
        public bool TeethInBothJaws
        {
            get
            {
                return AnyToothInUpperJaw && AnyToothInLowerJaw;
            }
        }

        /// <summary>
        /// The checked teeth in the upper jaw.
        /// </summary>
        public IList<Tooth> TeethInUpperJaw
        {
            get
            {
                return this.Teeth.Where(t => ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)).ToList();
            }
        }

        /// <summary>
        /// The checked teeth in the lower jaw.
        /// </summary>
        public IList<Tooth> TeethInLowerJaw
        {
            get
            {
                return this.Teeth.Where(t => !ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t.Number)).ToList();
            }
        }

        /// <summary>
        /// Returns true if the upper jaw is working as an antagonist.
        /// </summary>
        public bool IsUpperAntagonist
        {
            get
            {
                return OnlyTeethOfTypeInUpperJaw(PreparationTypes.Antagonist, PreparationTypes.Healthy, PreparationTypes.Missing);
            }
        }

        /// <summary>
        /// Returns true if any tooth in the upper jaw is a reconstruction.
        /// </summary>
        public bool UpperContainsReconstructions
        {
            get
            {
                // TeethInUpperJaw builds a new list on each access; this getter builds it up to
                // three times.
                if (this.TeethInUpperJaw != null && this.TeethInUpperJaw.Count > 0)
                {
                    return this.TeethInUpperJaw.Any(t => t.IsReconstruction);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if any tooth in the lower jaw is a reconstruction.
        /// </summary>
        public bool LowerContainsReconstructions
        {
            get
            {
                if (this.TeethInLowerJaw != null && this.TeethInLowerJaw.Count > 0)
                {
                    return this.TeethInLowerJaw.Any(t => t.IsReconstruction);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if the lower jaw is working as an antagonist.
        /// </summary>
        public bool IsLowerAntagonist
        {
            get
            {
                return OnlyTeethOfTypeInLowerJaw(PreparationTypes.Antagonist, PreparationTypes.Healthy, PreparationTypes.Missing);
            }
        }

        /// <summary>
        /// Returns true if only the teeth in the upper jaw are of the given type (at least one).
        /// </summary>
        /// <param name="prepTypes">the types tooth workes can have</param>
        /// <returns>if atleast one tooth is in the upper jaw and any tooth is only of the given prepTypes</returns>
        public bool OnlyTeethOfTypeInUpperJaw(params PreparationTypes[] prepTypes)
        {
            // Without this guard, an empty upper jaw would return true, because an empty loop
            // passes vacuously.
            if (!AnyToothInUpperJaw) return false;

            // check all teeth in the upper jaw if there are any that are not in the set of given prepTypes
            foreach (Tooth tw in this.TeethInUpperJaw)
            {
                if (!prepTypes.Contains(tw.PreparationType))
                {
                    // not all upper teeth are of that prep Type
                    return false;
                }
            }

            // all upper teeth are of the given types
            return true;
        }

        /// <summary>
        /// Returns true if any of the teeth in the upper jaw is of the given type (at least one).
        /// </summary>
        /// <param name="prepType">the tooth allowed types</param>
        /// <returns>true if any tooth in the upper jaw is of the given type</returns>
        public bool ContainsTeethOfTypeInUpperJaw(PreparationTypes prepType)
        {
            if (!AnyToothInUpperJaw) return false;

            foreach (Tooth tw in this.TeethInUpperJaw)
            {
                if (tw.PreparationType == prepType)
                {
                    // contains a tooth of the given type
                    return true;
                }
            }

            // no tooth of the given type
            return false;
        }

        /// <summary>
        /// Returns true if any of the teeth in the upper jaw is of any of the given types.
        /// </summary>
        /// <param name="prepType">the valid tooth types</param>
        /// <returns>true if any tooth in the upper jaw is of any type of prepType</returns>
        public bool ContainsTeethOfTypeInUpperJaw(params PreparationTypes[] prepType)
        {
            if (!AnyToothInUpperJaw) return false;

            foreach (Tooth tw in this.TeethInUpperJaw)
            {
                if (prepType.Contains(tw.PreparationType))
                {
                    // contains a tooth of the given type
                    return true;
                }
            }

            // no tooth of the given type
            return false;
        }

        /// <summary>
        /// Returns true if only the teeth in the lower jaw are of the given type (at least one).
        /// </summary>
        /// <param name="prepTypes">the types tooth workes can have</param>
        /// <returns>if atleast one tooth is in the lower jaw and any tooth is only of the given prepTypes</returns>
        public bool OnlyTeethOfTypeInLowerJaw(params PreparationTypes[] prepTypes)
        {
            // Without this guard, an empty lower jaw would return true, because an empty loop
            // passes vacuously.
            if (!AnyToothInLowerJaw) return false;

            // check all teeth in the lower jaw if there are any that are not in the set of given prepTypes
            foreach (Tooth tw in this.TeethInLowerJaw)
            {
                if (!prepTypes.Contains(tw.PreparationType))
                {
                    // not all lower teeth are of that prep Type
                    return false;
                }
            }

            // all lower teeth are of the given types
            return true;
        }

        /// <summary>
        /// Returns true if any of the teeth in the lower jaw is of the given type (at least one).
        /// </summary>
        /// <param name="prepType">the tooth allowed types</param>
        /// <returns>true if any tooth in the lower jaw is of the given type</returns>
        public bool ContainsTeethOfTypeInLowerJaw(PreparationTypes prepType)
        {
            if (!AnyToothInLowerJaw) return false;

            foreach (Tooth tw in this.TeethInLowerJaw)
            {
                if (tw.PreparationType == prepType)
                {
                    // contains a tooth of the given type
                    return true;
                }
            }

            // no tooth of the given type
            return false;
        }

        /// <summary>
        /// Returns true if any of the teeth in the lower jaw is of any of the given types.
        /// </summary>
        /// <param name="prepType">the valid tooth types</param>
        /// <returns>true if any tooth in the lower jaw is of any type of prepType</returns>
        public bool ContainsTeethOfTypeInLowerJaw(params PreparationTypes[] prepType)
        {
            if (!AnyToothInLowerJaw) return false;

            foreach (Tooth tw in this.TeethInLowerJaw)
            {
                if (prepType.Contains(tw.PreparationType))
                {
                    // contains a tooth of the given type
                    return true;
                }
            }

            // no tooth of the given type
            return false;
        }

        public void ReplaceTeethOfTypeInLowerJaw(PreparationTypes prepType, PreparationTypes byType)
        {
            // TeethInLowerJaw is a new list, but it holds the same Tooth objects, so the changes
            // reach Teeth.
            foreach (Tooth tw in this.TeethInLowerJaw)
            {
                if (tw.PreparationType == prepType)
                {
                    tw.PreparationType = byType;
                }
            }
        }

        /// <summary>
        /// method for merging antagonist with different types
        /// </summary>
        /// <param name="prepType"></param>
        /// <param name="byType"></param>
        public void ReplaceTeethOfTypeInUpperJaw(PreparationTypes prepType, PreparationTypes byType)
        {
            // TeethInUpperJaw is a new list, but it holds the same Tooth objects, so the changes
            // reach Teeth.
            foreach (Tooth tw in this.TeethInUpperJaw)
            {
                if (tw.PreparationType == prepType)
                {
                    tw.PreparationType = byType;
                }
            }
        }

        /// <summary>
        /// if the die descriptions for each tooth are valid
        /// </summary>
        public bool IsToothDataValid
        {
            get
            {
                string __DieTextualParameterName = ConfigBase.ApplicationSettings.DieTextualParameterName; // configured parameter that defines the texte displayed for the die scan
                int NumberOfParametersDefined = 0;
                foreach (Tooth tw in Teeth)
                {
                    if (tw.DieDescription != null) { NumberOfParametersDefined++; }
                }
                // The data is valid when either no tooth or every tooth has a die description. A
                // mix of the two is invalid. An empty Teeth counts as valid.
                return (NumberOfParametersDefined == 0 || NumberOfParametersDefined == Teeth.Count);
            }
        }

        /// <summary>
        /// if the treatment contains the data for multi die scanning
        /// </summary>
        public bool IsMultiDieTreatment
        {
            get
            {
                if (Teeth.Count == 0) { return false; }
                string __DieTextualParameterName = ConfigBase.ApplicationSettings.DieTextualParameterName; // configured parameter that defines the texte displayed for the die scan
                // Once validity holds, checking the first tooth is enough to tell whether all
                // teeth or none have descriptions. The empty check above keeps Teeth[0] in range.
                return (IsToothDataValid && Teeth[0].DieDescription != null);
            }
        }

        #endregion


        #region Iterator-Interface for single scan management

        /// <summary>
        /// Returns true if a separate gingiva scan mode has been selected in the upper jaw
        /// </summary>
        public bool IsSeparateGingivaScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                foreach (Tooth tw in TeethInUpperJaw)
                {
                    if (tw.SeparateGingivaScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true if a separate gingiva scan mode has been selected in the lower jaw
        /// </summary>
        public bool IsSeparateGingivaScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                foreach (Tooth tw in TeethInLowerJaw)
                {
                    if (tw.SeparateGingivaScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns all teeth with separate gingiva scans in the upper jaw
        /// </summary>
        public IList<Tooth> SeparateGingivaScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return new List<Tooth>();

                return this.TeethInUpperJaw.Where(t => t.SeparateGingivaScan).ToList();
            }
        }
        /// <summary>
        /// Returns all teeth with separate gingiva scans in the lower jaw
        /// </summary>
        public IList<Tooth> SeparateGingivaScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return new List<Tooth>();

                return this.TeethInLowerJaw.Where(t => t.SeparateGingivaScan).ToList();
            }
        }

        /// <summary>
        /// Returns true if a separate situ scan mode has been selected in the upper jaw
        /// </summary>
        public bool IsSeparateSituScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                foreach (Tooth tw in TeethInUpperJaw)
                {
                    if (tw.SituScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true if a separate situ scan mode has been selected in the lower jaw
        /// </summary>
        public bool IsSeparateSituScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                foreach (Tooth tw in TeethInLowerJaw)
                {
                    if (tw.SituScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns all teeth with separate situ scans in the upper jaw
        /// </summary>
        public IList<Tooth> SeparateSituScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return new List<Tooth>();

                return this.TeethInUpperJaw.Where(t => t.SituScan).ToList();
            }
        }
        /// <summary>
        /// Returns all teeth with separate situ scans in the lower jaw
        /// </summary>
        public IList<Tooth> SeparateSituScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return new List<Tooth>();

                return this.TeethInLowerJaw.Where(t => t.SituScan).ToList();
            }
        }

        /// <summary>
        /// Returns true if a separate scan abutment scan mode has been selected in the upper jaw
        /// </summary>
        public bool IsSeparateScanAbutmentScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                foreach (Tooth tw in TeethInUpperJaw)
                {
                    if (tw.ScanAbutmentScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true if a separate scan abutment scan mode has been selected in the lower jaw
        /// </summary>
        public bool IsSeparateScanAbutmentScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                foreach (Tooth tw in TeethInLowerJaw)
                {
                    if (tw.ScanAbutmentScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns all teeth with separate scan abutment scans in the upper jaw
        /// </summary>
        public IList<Tooth> SeparateScanAbutmentScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return new List<Tooth>();

                return this.TeethInUpperJaw.Where(t => t.ScanAbutmentScan).ToList();
            }
        }
        /// <summary>
        /// Returns all teeth with separate scan abutment scans in the lower jaw
        /// </summary>
        public IList<Tooth> SeparateScanAbutmentScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return new List<Tooth>();

                return this.TeethInLowerJaw.Where(t => t.ScanAbutmentScan).ToList();
            }
        }

        /// <summary>
        /// Returns true if a separate wax up scan mode has been selected in the upper jaw
        /// </summary>
        public bool IsSeparateWaxUpScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                foreach (Tooth tw in TeethInUpperJaw)
                {
                    if (tw.SeparateWaxupScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns true if a separate wax up scan mode has been selected in the lower jaw
        /// </summary>
        public bool IsSeparateWaxUpScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                foreach (Tooth tw in TeethInLowerJaw)
                {
                    if (tw.SeparateWaxupScan) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Returns all teeth with separate wax up scans in the upper jaw
        /// </summary>
        public IList<Tooth> SeparateWaxUpScanTeethUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return new List<Tooth>();

                return this.TeethInUpperJaw.Where(t => t.SeparateWaxupScan).ToList();
            }
        }
        /// <summary>
        /// Returns all teeth with separate wax up scans in the lower jaw
        /// </summary>
        public IList<Tooth> SeparateWaxUpScanTeethLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return new List<Tooth>();

                return this.TeethInLowerJaw.Where(t => t.SeparateWaxupScan).ToList();
            }
        }


        /// <summary>
        /// Returns true if any tooth in the upper jaw is of type ImplantTypes.SubstructureScan
        /// </summary>
        public bool IsSubstructureScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                return this.TeethInUpperJaw.Any(t => t.ImplantType == ImplantTypes.SubstructureScan);
            }
        }
        /// <summary>
        /// Returns true if any tooth in the lower jaw is of type ImplantTypes.SubstructureScan
        /// </summary>
        public bool IsSubstructureScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                return this.TeethInLowerJaw.Any(t => t.ImplantType == ImplantTypes.SubstructureScan);
            }
        }

        /// <summary>
        /// Returns true if any tooth in the upper jaw is a full denture tooth
        /// </summary>
        public bool IsEdentulousJawScanRequiredUpper
        {
            get
            {
                if (!AnyToothInUpperJaw) return false;

                return this.TeethInUpperJaw.Any(t => t.IsFullDentureTooth);
            }
        }
        /// <summary>
        /// Returns true if any tooth in the lower jaw is a full denture tooth
        /// </summary>
        public bool IsEdentulousJawScanRequiredLower
        {
            get
            {
                if (!AnyToothInLowerJaw) return false;

                return this.TeethInLowerJaw.Any(t => t.IsFullDentureTooth);
            }
        }

        /// <summary>
        /// Returns true if an aesthetic plate vestibular scan mode has been selected in the jaw
        /// </summary>
        public bool IsAestheticPlateScanRequired
        {
            get
            {
                // Unlike the jaw properties, this getter guards against a null Teeth.
                if (this.Teeth != null)
                {
                    return this.Teeth.Any(t => t.AestheticPlateScan);
                }
                return false;
            }
        }

        #endregion



        /// <summary>
        /// Teeth is created on first use, because a Treatment built without teeth has a null list.
        /// </summary>
        internal void AddTooth(Tooth tw)
        {
            if (this.Teeth == null)
            {
                this.Teeth = new List<Tooth>();
            }
            this.Teeth.Add(tw);
        }

        #region ICloneable Members

        public object Clone()
        {
            Treatment newTreatment = new Treatment();
            newTreatment.Teeth = new List<Tooth>();

            // A null Teeth throws here. Each tooth is cloned, so changes to the copy do not reach
            // the original's teeth.
            foreach (Tooth cur in Teeth)
            {
                newTreatment.Teeth.Add((Tooth)cur.Clone());
            }

            // The raw XML antagonist string is not copied, so the clone's getter returns
            // AntagonistType.ToString().
            newTreatment.AntagonistType = this.AntagonistType;
            newTreatment.FullFileName = this.FullFileName;

            return newTreatment;
        }

        #endregion
    }
}
