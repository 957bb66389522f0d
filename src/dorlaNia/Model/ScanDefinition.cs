namespace dorlaNia.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    public class ScanDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// The default is empty rather than null.
        /// </summary>
        protected string _outputFileName = "";
        protected AntagonistType _Antagonist;

        #region serialized members
        /// <summary>
        /// the file name for the scan data to be saved (or is saved)
        /// </summary>
        public virtual string OutputFilename
        {
            get { return _outputFileName; }
            set { _outputFileName = value; }
        }

        /// <summary>
        /// the scan strategy  scan
        /// </summary>
        public ScanType Strategy { get; set; }

        /// <summary>
        /// The scan data type 
        /// </summary>
        public ScanDataType ScanDataType { get; set; }


        /// <summary>
        /// Is set only if scan data type is RegistrationScan an IntraoralScan or Antagonist (no Matching).
        /// If true the registration scan depicts a single die in its center.
        /// (can be true for tray scans, too.  In this case the die is represented as a negative space)
        /// If false or not set at all the scan contains more than one die
        /// </summary>
        public bool? IsSingleDieInCenter { get; set; }

        /// <summary>
        /// Indicates if this scan has to be scanned along other scans without change in the model, it means that the model should be exactly the same.
        /// It could be Buccal, Lingual and Incisal scans if necessary
        /// </summary>
        public bool FurtherScansRequiredInSameModel { get; set; }

        /// <summary>
        /// true if to be scanned on the transfer plate where registration scans are scanned normally
        /// </summary>
        public bool ScanOnTransferPlate { get; internal set; }

        /// <summary> 
        /// if the scan will contain a single tooth , this property will have the tooth number in the first position, 
        /// </summary>
        public ReadOnlyCollection<int> ToothNumber
        {
            get
            {
                if (Teeth == null)
                    return null;
                return Teeth.Select((t) => t.Number).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// if the scan will contain more than one tooth, go here for the list of teeth 
        /// </summary>
        public IList<Tooth> Teeth { get; set; }

        public bool TeethInBothJaws
        {
            get
            {
                if (ToothNumber == null)
                    return false;

                // TOOTH_NUMBER_IS_UPPER_JAW returns false for invalid numbers, so the validity
                // check in the second count stops them from counting as lower.
                int cnt1 = ToothNumber.Count((int t) => (ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t) && ToothServices.VALID_TOOTH_NUMBER(t)));

                int cnt2 = ToothNumber.Count((int t) => (!ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(t) && ToothServices.VALID_TOOTH_NUMBER(t)));
                return cnt1 > 0 && cnt2 > 0;
            }
        }

        public bool OnlyUpperTeeth
        {
            get
            {
                // A null or empty tooth list is neither upper-only nor lower-only.
                if (ToothNumber == null || ToothNumber.Count < 1)
                {
                    return false;
                }

                foreach (int tn in ToothNumber)
                {
                    // Only the quadrant is checked, so any number below 30, e.g. 5 or 19, passes
                    // as upper.
                    int quadr = tn / 10;
                    if (quadr > 2)        // Teeth number of lower jaw
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool OnlyLowerTeeth
        {
            get
            {
                if (ToothNumber == null || ToothNumber.Count < 1)
                {
                    return false;
                }

                foreach (int tn in ToothNumber)
                {
                    int quadr = tn / 10;

                    // Accepts numbers 30..49. Validity of the position digit is not checked.
                    if (quadr > 4 || quadr < 3)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// only determines the Antagonist type if the scan is an antagonist scan 
        /// </summary>
        public AntagonistType Antagonist
        {
            get
            {
                return _Antagonist;
            }
            set
            {
                _Antagonist = value;
            }
        }
        #endregion
        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public override string ToString()
        {
            string teeth = "";
            if (ToothNumber != null)
            {
                // A sorted copy, so teeth 21 and 11 print as "11, 21" whatever the Teeth order.
                List<int> toothNums = ToothNumber.ToList();
                toothNums.Sort();
                foreach (var tn in toothNums)
                {
                    teeth += tn.ToString() + ", ";
                }
                // Removes the trailing ", ". When there are no teeth the string stays empty.
                if (teeth.Length > 0)
                    teeth = teeth.Substring(0, teeth.Length - 2);
            }
            return $"File name: {OutputFilename}; Strategy {Strategy}; Teeth: {teeth}";
        }
    }
}
