/*
 * Sorts scan definitions into a workflow order: non-registration scans before registration scans,
 * upper-jaw-only scans before lower-jaw-only and both-jaw scans, then by each scan data type's
 * position in a list the caller gives. The static Sort snapshots the input order and passes it to
 * a private comparer, which uses that snapshot to break ties so equal items keep their relative
 * order. The mush-bite and multi-tooth flags adjust where an antagonist is placed and the order
 * within one scan data type.
 */
namespace dorlaNia
{
    using System;
    using System.Collections.Generic;

    public class UpperThenLowerThenBothScanDefinitionComparer
        : Comparer<ExtendedScanDefinition>
    {
        /// <summary>
        /// When true, an antagonist paired with a scan of the other jaw is placed by where that
        /// scan's type stands relative to Overview.
        /// </summary>
        private bool _isMushBite;
        private bool _putMultiTeethInFront;

        /// <summary>
        /// Registration scans are sorted by teeth set to determine which one comes first. If sizes are equal, this 
        /// list is used to determine the order of scans. 
        /// </summary>
        private List<ExtendedScanDefinition> OrderInCaseOfInconsistencies;

        /// <summary>
        /// IndexOf returns -1 for a type not in this list, so unlisted types sort before all listed
        /// ones.
        /// </summary>
        private List<Model.ScanDataType> ScanDataTypeSortOrder { get; set; }

        public static void Sort(System.Collections.Generic.List<ExtendedScanDefinition> listToSort,
            List<Model.ScanDataType> scanDataTypeSortOrder,
            bool isMushBite,
            bool putMultiTeethInFront = false)
        {
            // List.Sort is unstable, so the snapshot of the original order serves as the final
            // tiebreaker.
            var copy = new List<ExtendedScanDefinition>();
            copy.AddRange(listToSort);
            listToSort.Sort(new UpperThenLowerThenBothScanDefinitionComparer(scanDataTypeSortOrder, isMushBite, putMultiTeethInFront, copy));
        }

        private UpperThenLowerThenBothScanDefinitionComparer(List<Model.ScanDataType> scanDataTypeSortOrder, bool isMushBite, bool putMultiTeethInFront, List<ExtendedScanDefinition> OrderInCaseOfInconsistencies)
        {
            if (scanDataTypeSortOrder == null)
            {
                throw new ArgumentNullException();
            }
            _isMushBite = isMushBite;
            ScanDataTypeSortOrder = scanDataTypeSortOrder;
            _putMultiTeethInFront = putMultiTeethInFront; this.OrderInCaseOfInconsistencies = OrderInCaseOfInconsistencies;
        }

        public override int Compare(ExtendedScanDefinition x, ExtendedScanDefinition y)
        {
            // Nulls sort first.
            if (x == null && y != null)
            {
                return -1;
            }

            if (x != null && y == null)
            {
                return 1;
            }

            if (x == null && y == null)
            {
                return 0;
            }

            //registration scans come last
            if (x.ScanDataType == Model.ScanDataType.Registration && y.ScanDataType != Model.ScanDataType.Registration)
            {
                return 1;
            }

            if (x.ScanDataType != Model.ScanDataType.Registration && y.ScanDataType == Model.ScanDataType.Registration)
            {
                return -1;
            }

            // Two bite-registration scans keep their original order; other registration pairs fall
            // through to the tooth and type rules.
            if (x.ScanDataType == Model.ScanDataType.Registration && y.ScanDataType == Model.ScanDataType.Registration)
            {
                if (x.Strategy == Model.ScanType.ExtraBiteRegistrationScan || x.Strategy == Model.ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                    if (y.Strategy == Model.ScanType.ExtraBiteRegistrationScan || y.Strategy == Model.ScanType.DesktopDigitalImpressionBiteRegistrationScan)
                    {
                        if (OrderInCaseOfInconsistencies != null)
                        {
                            // Difference of original positions: indices 3 and 1 give 2, placing x
                            // after y.
                            return OrderInCaseOfInconsistencies.IndexOf(x) - OrderInCaseOfInconsistencies.IndexOf(y);
                        }
                        else
                        {
                            return 0;
                        }
                    }
            }

            if (x.OnlyUpperTeeth)
            {
                if (y.OnlyLowerTeeth)
                {
                    // If y's type stands before Overview in ScanDataTypeSortOrder, y goes first;
                    // for example, y at index 0 with Overview at 2 returns 1. Otherwise the
                    // antagonist x goes first.
                    if (_isMushBite && x.ScanDataType == Model.ScanDataType.Antagonist)
                    {
                        //This solution for Kiss Bite cases works as long as only one upper and one lower scan exist.
                        //Otherwise there can't be a correct order of upper and lower scans and overview.
                        int yIndexOfScanDataType = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
                        int overviewIndex = ScanDataTypeSortOrder.IndexOf(Model.ScanDataType.Overview);
                        if (yIndexOfScanDataType < overviewIndex)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else if (_isMushBite && y.ScanDataType == Model.ScanDataType.Antagonist)
                    {
                        int xIndexOfScanDataType = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
                        int overviewIndex = ScanDataTypeSortOrder.IndexOf(Model.ScanDataType.Overview);
                        if (xIndexOfScanDataType < overviewIndex)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    // Without the mush-bite case an upper-only scan precedes a lower-only one.
                    return -1;
                }
                else if (y.TeethInBothJaws)
                {
                    // Upper-only scans also precede both-jaw scans; two upper-only scans fall
                    // through to the type order.
                    return -1;
                }
            }

            // Mirrors the upper-only block: a lower-only scan goes after an upper-only one by
            // default but before both-jaw scans.
            if (x.OnlyLowerTeeth)
            {
                if (y.OnlyUpperTeeth)
                {
                    if (_isMushBite && x.ScanDataType == Model.ScanDataType.Antagonist)
                    {
                        //This solution for Kiss Bite cases works as long as only one upper and one lower scan exist.
                        //Otherwise there can't be a correct order of upper and lower scans and overview.
                        int yIndexOfScanDataType = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
                        int overviewIndex = ScanDataTypeSortOrder.IndexOf(Model.ScanDataType.Overview);
                        if (yIndexOfScanDataType < overviewIndex)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else if (_isMushBite && y.ScanDataType == Model.ScanDataType.Antagonist)
                    {
                        int xIndexOfScanDataType = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
                        int overviewIndex = ScanDataTypeSortOrder.IndexOf(Model.ScanDataType.Overview);
                        if (xIndexOfScanDataType < overviewIndex)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    return 1;
                }
                else if (y.TeethInBothJaws)
                {
                    return -1;
                }
            }

            // Both-jaw scans go after single-jaw ones; a scan without teeth counts as neither and
            // so also precedes them.
            if (x.TeethInBothJaws && !y.TeethInBothJaws)
            {
                return 1;
            }
            if (!x.TeethInBothJaws && y.TeethInBothJaws)
            {
                return -1;
            }

            var toCompareA = ScanDataTypeSortOrder.IndexOf(x.ScanDataType);
            var toCompareB = ScanDataTypeSortOrder.IndexOf(y.ScanDataType);
            if (toCompareA == toCompareB)
            {
                if (_putMultiTeethInFront)
                {
                    if ((x.Teeth != null) && (y.Teeth != null))
                    {
                        // More teeth come first, so counts 3 and 1 give -1. Two scans with the
                        // same count above one give 0 here, which skips the original-order
                        // tiebreak.
                        if ((x.Teeth.Count != y.Teeth.Count) || (x.Teeth.Count != 1))
                        {
                            return -x.Teeth.Count.CompareTo(y.Teeth.Count);
                        }
                        else
                        {
                            // Two single-tooth scans go by extended index, so 18 (101) precedes 11
                            // (108), which precedes 21 (109).
                            return ToothServices.TOOTH_NUMBER_TO_EXTENDED(x.ToothNumber[0]).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(y.ToothNumber[0]));
                        }
                    }
                    else if ((x.Teeth != null) && (y.Teeth == null))
                    {
                        // A scan with a teeth list precedes one without; two scans without lists
                        // fall through.
                        return -1;
                    }
                    else if ((x.Teeth == null) && (y.Teeth != null))
                    {
                        return 1;
                    }
                }
            }
            // Same type and no other rule decided: keep the original order.
            if (toCompareA == toCompareB && OrderInCaseOfInconsistencies != null)
            {
                return OrderInCaseOfInconsistencies.IndexOf(x) - OrderInCaseOfInconsistencies.IndexOf(y);
            }
            else
            {
                // Different types, or no snapshot: order by position in ScanDataTypeSortOrder.
                return toCompareA.CompareTo(toCompareB);
            }
        }
    }
}
