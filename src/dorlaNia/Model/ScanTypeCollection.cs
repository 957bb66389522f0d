/*
 * Wraps a list of scan types with constructors for writing fixed sets inline: from a sequence,
 * from one value, or from several values. The several-value form skips repeats, while the sequence
 * form copies them as given. Both of these leave the list empty on null. Registration builds a new
 * collection on each access, so changing one result does not affect what other callers get.
 */
using System.Collections.Generic;

namespace dorlaNia.Model
{
    /// <summary>
    /// This class is only to simplify initialization of scan types with
    /// hard coded values (example: return new ScanTypeCollection(ScanType.xyz);)
    /// </summary>
    #region --> Scan type collections given in code

    public class ScanTypeCollection : List<ScanType>
    {
        public ScanTypeCollection(IEnumerable<ScanType> types)
        {
            if (types == null)
            {
                return;
            }
            AddRange(types);
        }

        public ScanTypeCollection(ScanType type1)
        {
            Add(type1);
        }

        public ScanTypeCollection(params ScanType[] types)
        {
            if (types == null)
            {
                return;
            }

            for (int i = 0; i < types.Length; i++)
            {
                if (!Contains(types[i]))
                {
                    Add(types[i]);
                }
            }
        }

        public static ScanTypeCollection Registration => new(ScanType.VestibularRegistrationScan
                                                           , ScanType.ArticulatorPlate
                                                           , ScanType.ExtraBiteRegistrationScan
                                                           , ScanType.DesktopDigitalImpressionBiteRegistrationScan);
    }
    #endregion
}
