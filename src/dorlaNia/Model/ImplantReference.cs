namespace dorlaNia.Model
{
    using DentalConfig;
    using welnodor;
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Xml.Serialization;

    [System.Serializable]
    public struct MeasuredPoint
    {
        public double x;
        public double y;
        public double z;

        public MeasuredPoint(double X, double Y, double Z)
        {
            x = X;
            y = Y;
            z = Z;
        }
    }

    [System.Serializable]
    public struct MeasuredDirection
    {
        public double x;
        public double y;
        public double z;

        public MeasuredDirection(double X, double Y, double Z)
        {
            x = X;
            y = Y;
            z = Z;
        }
    }

    /// <summary>
    /// Kept only so that older files with this element can still be read.
    /// </summary>
    [System.Serializable]
    [System.Obsolete("please do not write CylinderMeasurement anymore, use ScanAbutmentMeasurement instead. Still here for backward compatibility")]
    public class CylinderMeasurement
    {
        #region public members

        public double CylinderRadius;
        public double CylinderHeight;
        public MeasuredPoint CylinderTopCenter;
        public MeasuredDirection CylinderDirection;
        public MeasuredDirection CylinderSideDirection;
        #endregion
    }


    [System.Serializable]
    public class ScanAbutmentMeasurement
    {
        #region public members
        public double Radius;
        public MeasuredPoint TopCenter;
        public MeasuredDirection TopDirection;
        public MeasuredDirection SideDirection;
        /// <summary>
        /// NaN means not measured. HeightSpecified is then false and XmlSerializer omits the
        /// element.
        /// </summary>
        public double Height = double.NaN;

        public string ScanAbutmentDescr;
        public string ScanAbutmentType;
        public string ScanAbutmentSubType;

        /// <summary>
        /// XmlSerializer writes a member only when its matching ...Specified property is true.
        /// XmlIgnore keeps these flags out of the file.
        /// </summary>
        [XmlIgnore]
        public bool HeightSpecified { get { return !double.IsNaN(Height); } }
        [XmlIgnore]
        public bool ScanAbutmentDescrSpecified { get { return ScanAbutmentDescr != null; } }
        [XmlIgnore]
        public bool ScanAbutmentTypeSpecified { get { return ScanAbutmentType != null; } }
        [XmlIgnore]
        public bool ScanAbutmentSubTypeSpecified { get { return ScanAbutmentSubType != null; } }
        #endregion

        /// <summary>
        /// Built as "Descr.Type.SubType", skipping empty parts: Descr "A", Type null, SubType "C"
        /// gives "A.C". Type and subtype are dropped when Descr is empty, which gives "Unknown".
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                string name = "";
                if (!string.IsNullOrEmpty(ScanAbutmentDescr))
                {
                    name = ScanAbutmentDescr;
                    if (!string.IsNullOrEmpty(ScanAbutmentType))
                        name += "." + ScanAbutmentType;
                    if (!string.IsNullOrEmpty(ScanAbutmentSubType))
                        name += "." + ScanAbutmentSubType;
                }
                else
                {
                    name = "Unknown";
                }
                return name;
            }
        }

        [XmlIgnore]
        public string Description
        {
            get
            {
                // desc starts as Name, so it stays Name unless TryTranslate replaces it using the
                // key Name + ".ScanAbutment".
                string desc = Name;
                if (ConfigBase.Translation.TryTranslate(Name + ".ScanAbutment", out var translated)) desc = translated;
                return desc;
            }
        }
    }

    [System.Serializable]
    public class SinglePointMeasurement
    {
        public MeasuredPoint SinglePoint;
    }

    [System.Serializable]
    public class OrientationMatrix
    {
        /// <summary>
        /// Sixteen separate fields, each written as its own XML element named by its two index
        /// digits.
        /// </summary>
        public double _00;
        public double _01;
        public double _02;
        public double _03;
        public double _10;
        public double _11;
        public double _12;
        public double _13;
        public double _20;
        public double _21;
        public double _22;
        public double _23;
        public double _30;
        public double _31;
        public double _32;
        public double _33;
    }

    [System.Serializable]
    [GenerateXmlSerializerInclude]
    public class ImplantReference
    {
        /// <summary>
        /// tooth number of the implant 
        /// </summary>
        public int ToothNumber;
        /// <summary>
        /// description of scanner type (which this implant reference is scanned with) 
        /// </summary>
        public string ScannerTypeDescription;
        /// <summary>
        /// software version of the scanner this implant reference is scanned with 
        /// </summary>
        public string ScannerSoftwareVersion;
        /// <summary>
        /// quadaRix version this implant reference was scanned with 
        /// </summary>
        public string quadaRixSoftwareVersion;
        /// <summary>
        /// description of the plugin type 
        /// </summary>
        public string quadaRixPluginType;
        /// <summary>
        /// cylinder information; will be null if no such measurement has taken place 
        /// </summary>
        public CylinderMeasurement Cylinder;
        /// <summary>
        /// scan abutment information; will be null if no such measurement has taken place 
        /// </summary>
        public ScanAbutmentMeasurement ScanAbutment;
        /// <summary>
        /// single point maesurement; will be null if no such measurement has taken place 
        /// </summary>
        public SinglePointMeasurement SinglePointTopCenter;

        /// <summary>
        /// flag for when the implant reference is registered to current scan data 
        /// Used for invalidating implant references after a rescan more easily
        /// </summary>
        public bool? IsRegisteredToScanData;
        /// <summary>
        /// flag for when the implant reference type comes from library 
        /// </summary>
        public bool? IsImplantPosition;

        public OrientationMatrix OrientationMatrix;

        public string ImplantName;

        #region not serialized member
        /// <summary>
        /// the filename should be set when reading or storing the implant reference 
        /// </summary>
        public string Filename;

        /// <summary>
        /// the hash for the implant reference 
        /// </summary>
        [XmlIgnore]
        public string ImplantReferenceFileHashSHA256;
        #endregion

        #region Xml Serialization helpers
        [XmlIgnore]
        public bool CylinderMeasurementSpecified { get { return Cylinder != null; } }
        [XmlIgnore]
        public bool ScanAbutmentMeasurementSpecified { get { return ScanAbutment != null; } }
        /// <summary>
        /// Together with the flags below, this omits the element when the value is null.
        /// </summary>
        [XmlIgnore]
        public bool SinglePointTopCenterSpecified { get { return SinglePointTopCenter != null; } }
        [XmlIgnore]
        public bool IsRegisteredToScanDataSpecified { get { return IsRegisteredToScanData.HasValue; } }
        [XmlIgnore]
        public bool IsImplantPositionSpecified { get { return IsImplantPosition.HasValue; } }
        [XmlIgnore]
        public bool OrientationMatrixSpecified { get { return OrientationMatrix != null; } }

        #endregion

        #region methods
        /// <summary>
        /// FileMode.Create overwrites an existing file. FileShare.ReadWrite lets other readers and
        /// writers open it during the write. Any exception is swallowed and reported only as false,
        /// and Filename is not updated.
        /// </summary>
        public bool StoreToFile(string fileName)
        {
            XmlSerializer r = ConfigBase.GetXmlSerializer(typeof(ImplantReference));
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    r.Serialize(fs, this);
                }
                return true;
            }
            catch
            { return false; }
        }

        #endregion
    }
}
