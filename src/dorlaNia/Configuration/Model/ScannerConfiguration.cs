using DentalConfig;
using welnodor;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace dorlaNia.Configuration.Model
{
    /// <summary>
    /// main configuration object to hold / define the complete scanner configuration
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class ScannerConfiguration
    {
        public List<ScanStrategy> ScanStrategies { get; set; }

        /// <summary>
        /// This scan type is used as a default for unknown scanning work items
        /// </summary>
        public const ScanType SCAN_TYPE_TO_USE_AS_FALLBACK = ScanType.StandardScan;

        [Obsolete]
        public ScanStrategy GetStrategyForScanTypeOrStandard(ScanType scanType)
        {
            // Undefined means no articulation option, so only programs without an option match
            // first.
            return GetStrategyForScanTypeOrStandard(scanType, ArticulationOption.Undefined);
        }

        /// <summary>
        /// Gets the scan strategy for the given scan type or the default scanning strategy if the given scan type is not available.
        /// </summary>
        /// <param name="scanType">scan type to get the scantype program for</param>
        /// <param name="option">articulation option to look for</param>
        /// <returns>the scan strategy, or null if none is configured</returns>
        public ScanStrategy GetStrategyForScanTypeOrStandard(ScanType scanType, ArticulationOption option)
        {
            if (ScanStrategies == null)
            {
                return null;
            }

            // The first attempt needs an exact match on both scan type and articulation option.
            ScanStrategy strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == scanType && a.ArticulationOption == option);

            if (strategy == null && option != ArticulationOption.Undefined)
            {
                // perhaps searching for a specific scan type
                // did not yield results, so check if a general
                // program (without articulator options) exists
                strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == scanType && a.ArticulationOption == ArticulationOption.Undefined);
            }

            // scan type is not configured
            // or at least both scan type and option combination is not configured
            // find fall back processes
            if (strategy == null)
            {
                // A desktop bite registration first falls back to the extra bite registration
                // program and, failing that, to the impression program below.
                if (scanType == ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                {
                    strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.ExtraBiteRegistrationScan);
                }
            }

            if (strategy == null)
            {
                if (scanType == ScanType.ExtraBiteRegistrationScan || scanType == ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                {
                    strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.Impression);
                }
            }

            if (strategy == null && scanType == ScanType.SubstructureScan)
            {
                strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.Pontic);
            }

            if (strategy == null && scanType == ScanType.EdentulousJawScan)
            {
                strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.Pontic);
            }

            if (strategy == null && scanType == ScanType.AestheticPlateScan)
            {
                // This keeps the same option-first, then-Undefined order as the main lookup, but
                // for the vestibular registration program.
                strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.VestibularRegistrationScan && a.ArticulationOption == option);

                if (strategy == null && option != ArticulationOption.Undefined)
                {
                    // fallback scan without options
                    strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.VestibularRegistrationScan && a.ArticulationOption == ArticulationOption.Undefined);
                }
            }

            // fall back to standard scan
            if (strategy == null && scanType != ScanType.StandardScan)
            {
                // Multi-die recurses as a preparation scan, so the preparation scan's own
                // fallbacks, ending with the standard scan, apply in turn.
                if (scanType == ScanType.MultidieScan)
                {
                    // the multi die scan should use the programs of the single die scan if not existent
                    return GetStrategyForScanTypeOrStandard(ScanType.PreparationScan, option);
                }

                // fall back to standar scan
                strategy = ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.StandardScan);
            }
            
            return strategy;
        }

        public bool IsValidConfiguration
        {
            get
            {
                if (this.ScanStrategies == null || this.ScanStrategies.Count == 0)
                {
                    return false;
                }
                else
                {
                    // A configuration counts as valid only if a standard scan exists, because that
                    // is the last fallback of the lookup.
                    return this.ScanStrategies.FirstOrDefault(a => a.ScanType == ScanType.StandardScan) != null;
                }
            }
        }

        public static ScannerConfiguration Load(string fileName)
        {
            ScannerConfiguration configuration = null;

            // A missing or empty path gives null rather than throwing; a malformed file still
            // throws from Deserialize.
            if (fileName == null || fileName == "" || !File.Exists(fileName))
            {
                return configuration;
            }

            XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(ScannerConfiguration));

            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                configuration = (ScannerConfiguration)serializer.Deserialize(stream);
            }

            return configuration;
        }

        public bool Save(string fileName)
        {
            XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(ScannerConfiguration));

            try
            {
                // FileMode.Create truncates any existing file; if the write fails partway, the old
                // content is already gone.
                using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    serializer.Serialize(stream, this);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }

}
