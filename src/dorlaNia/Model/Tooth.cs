/*
 * Models one tooth of a treatment, with its number, preparation and implant type, reconstruction
 * type and per-tooth scan flags, and groups teeth into blocks. ToothBlock finds a tooth's
 * neighbours by asking ToothServices for the next or previous tooth number and then searching the
 * block for a tooth with that number, so the order of the block's list does not matter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace dorlaNia.Model
{
    public class Tooth : ICloneable
    {
        public int Number { get; set; }
        private PreparationTypes _prepType;

        public PreparationTypes PreparationType
        {
            // A SubstructureScan implant always reads as Pontic, whatever was set; the setter
            // still stores the given value, which shows again once the implant type changes.
            get => (ImplantType == ImplantTypes.SubstructureScan) ? PreparationTypes.Pontic : _prepType;
            set => _prepType = value;
        }
        public bool SeparateGingivaScan { get; set; }
        public bool SeparateWaxupScan { get; set; }
        public bool ScanAbutmentScan { get; set; }
        public bool SituScan { get; set; }

        public const string FullDentureTooth = "ProstheticTooth";
        public const string BarSegmentTooth = "BarSegment";
        /// <summary>
        /// Reconstruction types treated as not being a reconstruction; IsReconstruction compares
        /// against them ignoring case.
        /// </summary>
        private static readonly List<string> _handleAsNonReconstruction = new List<string> { "Undefined", "HealthyTooth", "Antagonist", "MissingTooth", "PreviouslyReconstructedTooth" };

        public string ReconstructionType { get; set; }
        public string DieDescription { get; set; }
        public bool MesialConnector { get; set; }
        public bool AestheticPlateScan { get; set; }
        
        [System.Xml.Serialization.XmlElement("ImplantType")]
        public string ImplantTypeString
        {
            get
            {
                return this.ImplantType.ToString();
            }
            set
            {
                // An empty or whitespace value first sets Undefined, then still fails the parse
                // and is traced; any other unknown text is traced and leaves ImplantType
                // unchanged.
                var s = value;
                if (string.IsNullOrWhiteSpace(s))
                {
                    this.ImplantType = ImplantTypes.Undefined;
                }
                ImplantTypes ti = ImplantTypes.Undefined;
                if (Enum.TryParse<ImplantTypes>(s, out ti))
                {
                    this.ImplantType = ti;
                    return;
                }
                Trace.WriteLine("UnknownImplantTypeString:" + s);  
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public ImplantTypes ImplantType { get; set; }

        public override string ToString()
        {
            return Number + "; " + PreparationType;
        }

        /// <summary>
        /// Null or empty counts as a reconstruction; for example "healthytooth" gives false, while
        /// any name outside the list gives true.
        /// </summary>
        public bool IsReconstruction => string.IsNullOrEmpty(ReconstructionType) || !_handleAsNonReconstruction.Contains(ReconstructionType, StringComparer.InvariantCultureIgnoreCase);
        public bool IsFullDentureTooth => string.Equals(FullDentureTooth, ReconstructionType, StringComparison.InvariantCultureIgnoreCase);
        public bool IsBarSegmentTooth => string.Equals(BarSegmentTooth, ReconstructionType, StringComparison.InvariantCultureIgnoreCase);

        public object Clone()
        {
            // PreparationType is copied through its getter, so cloning a SubstructureScan tooth
            // stores Pontic in the clone's own field.
            Tooth clone = new Tooth()
                              {
                                  Number = Number, 
                                  PreparationType = PreparationType, 
                                  SeparateGingivaScan = this.SeparateGingivaScan, 
                                  SeparateWaxupScan = this.SeparateWaxupScan, 
                                  ScanAbutmentScan = this.ScanAbutmentScan, 
                                  SituScan = SituScan, 
                                  ReconstructionType = ReconstructionType, 
                                  DieDescription = DieDescription, 
                                  MesialConnector = MesialConnector,
                                  AestheticPlateScan = AestheticPlateScan,
                                  ImplantType = ImplantType
                              };
            return clone;
        }
    }

    public class ToothBlock
    {
        public IList<Tooth> ToothInBlock { get; set; }
        public ToothBlock()
        {
            ToothInBlock = new List<Tooth>();
        }
        /// <summary>
        /// Contains uses reference equality here, since Tooth does not override Equals, so a
        /// different Tooth object with the same Number is still added.
        /// </summary>
        public void AddTooth(Tooth number)
        {
            if (!ToothInBlock.Contains(number))
                ToothInBlock.Add(number);
        }
        public override string ToString()
        {
            string toothStr = "";
            foreach (Tooth tooth in ToothInBlock)
            {
                toothStr += tooth.Number + " - ";
            }
            // Each number is followed by " - ", so the last three characters are cut: teeth 11 and
            // 12 give "11 - 12", and an empty block gives an empty string.
            if (toothStr.Length > 0)
            {
                toothStr = toothStr.Substring(0, toothStr.Length - 3);
            }
            return toothStr;
        }
        /// <summary>
        /// Returns true when any tooth in the block has the number ToothServices gives as next;
        /// GetNext returns that tooth or null.
        /// </summary>
        public bool HasNext(Tooth tooth)
        {
            int number = tooth.Number;
            int nextNumber = ToothServices.TOOTH_NUMBER_NEXT(number);
            return ToothInBlock.Count(t => t.Number == nextNumber) > 0;
        }
        public Tooth GetNext(Tooth tooth)
        {
            int number = tooth.Number;
            int nextNumber = ToothServices.TOOTH_NUMBER_NEXT(number);
            return ToothInBlock.FirstOrDefault(t => t.Number == nextNumber);
        }
        /// <summary>
        /// Mirror of HasNext and GetNext, using the previous tooth number instead.
        /// </summary>
        public bool HasPrev(Tooth tooth)
        {
            int number = tooth.Number;
            int prevNumber = ToothServices.TOOTH_NUMBER_PREV(number);
            return ToothInBlock.Count(t => t.Number == prevNumber) > 0;
        }
        public Tooth GetPrev(Tooth tooth)
        {
            int number = tooth.Number;
            int prevNumber = ToothServices.TOOTH_NUMBER_PREV(number);
            return ToothInBlock.FirstOrDefault(t => t.Number == prevNumber);
        }
        public bool IsInUpperJaw
        {
            get
            {
                // An empty block reports false; otherwise only the first tooth's number decides,
                // and the other teeth are not checked.
                if (ToothInBlock.Count == 0)
                {
                    return false;
                }

                return ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(ToothInBlock[0].Number);
            }
        }
    }
}
