/*
 * Converts and relates tooth numbers made of a quadrant digit (1 to 4) and a position digit (1 to
 * 8), as ints and as two-character strings. Neighbor steps go through an extended index that runs
 * each jaw as one sequence, so stepping by one crosses the midline. The string helpers give
 * mesial, distal, counterpart and antagonist ids, jaw membership and the tooth list of a jaw.
 */
namespace dorlaNia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ToothServices
    {
        public const string UpperJaw_LeftMiddleToothId = "11";
        public const string UpperJaw_RightMiddleToothId = "21";
        public const string LowerJaw_LeftMiddleToothId = "31";
        public const string LowerJaw_RightMiddleToothId = "41";

        public static int TOOTH_NUMBER_TO_EXTENDED(int TN)
        {
            // Maps to 101 to 116 for the upper jaw and 201 to 216 for the lower: odd quadrants
            // count down from the back, so 18 gives 101 and 11 gives 108, and even quadrants
            // continue, so 21 gives 109 and 28 gives 116. No range check is done here.
            var extPartTN = TN < 30 ? 100 : 200;

            if (TN / 10 % 2 == 1)
                return extPartTN + 8 - TN % 10 + 1;
            else
                return extPartTN + TN % 10 + 8;
        }

        public static int TOOTH_NUMBER_FROM_EXTENDED(int TNE)
        {
            // Inverse of TOOTH_NUMBER_TO_EXTENDED; values outside 101-116 and 201-216 give 0.
            // Example: 209 has base1 30 and resTn 9, giving 30 + 2 + 9 = 41.
            if (TNE < 101 || TNE > 216 || (TNE > 116 && TNE < 201))
                return 0;
            int base1 = (TNE / 100 - 1) * 20 + 10;
            int resTn = TNE % 100;

            if (resTn <= 8)
                resTn = base1 + 8 - resTn + 1;
            else
                resTn = base1 + 2 + resTn;
            return resTn;
        }

        public static int TOOTH_NUMBER_NEXT(int TN)
        {
            // Steps along the extended index, so 11 is followed by 21, and 28 has no next tooth,
            // giving 0.
            return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) + 1);
        }

        public static int TOOTH_NUMBER_PREV(int TN)
        {
            return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) - 1);
        }

        public static bool TOOTH_NUMBERS_ARE_NEIGHBORS(int TN1, int TN2)
        {
            // Validation comes first because the extended mapping accepts any int; an end-of-jaw
            // step gives 0, which never equals a valid TN2.
            if (INVALID_TOOTH_NUMBER(TN1) || INVALID_TOOTH_NUMBER(TN2))
                return false;
            return TOOTH_NUMBER_PREV(TN1) == TN2 || TOOTH_NUMBER_NEXT(TN1) == TN2;
        }

        public static bool TOOTH_NUMBER_IS_UPPER_JAW(int TN)
        {
            if (INVALID_TOOTH_NUMBER(TN))
                return false;
            int quadrant = TN / 10;
            if (quadrant == 1 || quadrant == 2)
                return true;
            else
                return false;
        }

        public static Boolean VALID_TOOTH_NUMBER(int TN)
        {
            // Valid numbers lie from 11 to 48 with a position digit of 1 to 8, so for example 30
            // and 19 fail.
            if (TN <= 10 || TN >= 50)
                return false;
            if (TN % 10 == 0 || TN % 10 > 8)
                return false;
            return true;
        }

        public static Boolean INVALID_TOOTH_NUMBER(int TN)
        {
            return !VALID_TOOTH_NUMBER(TN);
        }


        private static bool IsMiddleTooth(string toothId)
        {
            return
               toothId == ToothServices.UpperJaw_LeftMiddleToothId ||
               toothId == ToothServices.UpperJaw_RightMiddleToothId ||
               toothId == ToothServices.LowerJaw_LeftMiddleToothId ||
               toothId == ToothServices.LowerJaw_RightMiddleToothId;
        }

        private static string CounterpartTooth(string toothId)
        {
            // Swaps to the other quadrant of the same jaw, keeping the position digit; any other
            // first character throws.
            switch (toothId[0])
            {
                case '1':
                    return String.Format("2{0}", toothId[1]);
                case '2':
                    return String.Format("1{0}", toothId[1]);
                case '3':
                    return String.Format("4{0}", toothId[1]);
                case '4':
                    return String.Format("3{0}", toothId[1]);
            }
            throw new Exception();
        }

        public static string GetMesialToothIdForTooth(string ToothId)
        {
            // A central incisor's mesial neighbor is the other central incisor, so "11" gives
            // "21"; other ids decrement the position digit, so "15" gives "14".
            if (IsMiddleTooth(ToothId))
            {
                // Handle middle tooth
                return CounterpartTooth(ToothId);
            }
            else
            {
                return ToothId[0].ToString() + (Convert.ToInt32(ToothId[1].ToString()) - 1);
            }
        }


        public static string GetDistalToothIdForTooth(string ToothId)
        {
            // Position 8 is the last tooth of a quadrant, so it has no distal neighbor.
            if (ToothId[1] == '8')
            {
                return null;
            }
            else
            {
                return ToothId[0].ToString() + (Convert.ToInt32(ToothId[1].ToString()) + 1).ToString();
            }
        }


        public static string GetAntagonistToothNumber(string toothNumber)
        {
            string t;
            // Pairs quadrant 1 with 4 and 2 with 3 across the jaws, unlike CounterpartTooth, so
            // "16" gives "46"; an unknown quadrant gives an empty string.
            switch (toothNumber[0])
            {
                case '1':
                    t = "4" + toothNumber[1];
                    break;
                case '4':
                    t = "1" + toothNumber[1];
                    break;
                case '2':
                    t = "3" + toothNumber[1];
                    break;
                case '3':
                    t = "2" + toothNumber[1];
                    break;
                default:
                    t = "";
                    break;
            }
            return t;
        }

        public static Jaws GetJawForTooth(string toothId)
        {
            // Only quadrants 1 and 2 are upper; any other first character, valid or not, yields
            // Lower.
            if ((toothId[0] == '1') || (toothId[0] == '2'))
            {
                return Jaws.Upper;
            }
            else
            {
                return Jaws.Lower;
            }
        }

        public static Jaws GetOppositeJaw(Jaws jaw)
        {
            switch (jaw)
            {
                case Jaws.Upper:
                    return Jaws.Lower;
                case Jaws.Lower:
                    return Jaws.Upper;
                default:
                    throw new ArgumentException("Unknown jaw");
            }
        }

        public static bool AllToothInSameJaws(IList<string> toothIds)
        {
            if (toothIds == null)
            {
                throw new ArgumentNullException("Tooth list is empty");
            }

            if (toothIds.Count == 0)
            {
                return true;
            }

            // The first id fixes the allowed quadrants, so ["11", "25"] is true and ["11", "31"]
            // is false; a first id from another quadrant throws ArgumentException.
            var quadrantsInSameJaw = GetQuadrantsInSameJaw(toothIds[0]);

            foreach (var id in toothIds)
            {
                var quadrant = id.Substring(0, 1);
                if (!quadrantsInSameJaw.Contains(quadrant))
                {
                    return false;
                }
            }

            return true;
        }

        private static string[] GetQuadrantsInSameJaw(string toothId)
        {
            if ((toothId[0] == '1') || (toothId[0] == '2'))
            {
                return new[] { "1", "2" };
            }

            if ((toothId[0] == '3') || (toothId[0] == '4'))
            {
                return new[] { "3", "4" };
            }

            throw new ArgumentException("Invalid tooth id");
        }

        public static IList<string> GetTeethInJaw(Jaws jaw, bool excludeThirdMolars = false)
        {
            var teeth = new List<string>();

            int quadrant0 = 0, quadrant1 = 0;
            // The inner loop bound is exclusive, so 9 gives positions 1 to 8 (16 ids per jaw) and
            // 8 drops the third molars, giving 14.
            int maxToothNumber = excludeThirdMolars ? 8 : 9;

            switch (jaw)
            {
                case Jaws.Upper:
                    quadrant0 = 1;
                    quadrant1 = 2;
                    break;
                case Jaws.Lower:
                    quadrant0 = 3;
                    quadrant1 = 4;
                    break;
            }
            for (int i = quadrant0; i <= quadrant1; i++)
            {
                for (int j = 1; j < maxToothNumber; j++)
                {
                    teeth.Add(i.ToString() + j.ToString());
                }
            }

            return teeth;
        }
    }
}
