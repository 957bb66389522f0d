using System;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// ";" separates OR terms, "," separates AND terms inside one, and a leading "!" negates a
    /// feature. "," binds tighter, so "A,!B;C" means (A and not B) or C, and there is no grouping.
    /// </summary>
    internal class FeaturePermissionParser
    {
        private const string Conjunction_Placeholder = ",";
        private const string Disjunction_Placeholder = ";";

        /// <summary>
        /// Parses a permissions string and creates an appropriate <see cref="IFeaturePermission"/> instance.
        /// </summary>
        /// <param name="permissionsString">The permission string to parse.</param>
        /// <param name="checkDelegate">The check delegate that determines following parameters.</param>
        /// <returns>A <see cref="IFeaturePermission"/> instance representing the given string.</returns>
        public static IFeaturePermission Parse(string permissionsString, FeatureEnabledCheckDelegate checkDelegate)
        {
            if (null == permissionsString)
            {
                throw new FeatureExpressionParseException("null");
            }

            if(null == checkDelegate)
            {
                throw new FeatureExpressionParseException("null2");
            }

            // After trimming, a blank expression goes to CreateFromPrimitive and throws there.
            permissionsString = permissionsString.Trim();

            if (permissionsString.Contains(Conjunction_Placeholder) || permissionsString.Contains(Disjunction_Placeholder))
            {
                // we have to create a CompositePermission because somehow 
                // the permissionsString contains an AND or OR operator.
                // (in the current spec any parentheses are ignored altogether)

                CompositeFeaturePermission toReturn = new CompositeFeaturePermission(JunctionOperator.Or);

                // RemoveEmptyEntries drops zero-length pieces such as the one in "A;;B". A
                // whitespace-only piece like "A; ;B" survives and throws in CreateFromPrimitive.
                string[] disjunctions = permissionsString.Split(new string[] { Disjunction_Placeholder }, StringSplitOptions.RemoveEmptyEntries);
                // Only reached for input made solely of ";" characters, such as ";;".
                if (disjunctions.Length == 0)
                {
                    // but in case it's empty (e.g. due to whitespaces in the text) we most likely encountered a spelling mistake or incorrect token of some kind
                    throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" + permissionsString);
                }

                foreach(string disjunction in disjunctions)
                {
                    // The disjunction gets parsed if there was a conjunction operator present
                    if (disjunction.Contains(Conjunction_Placeholder))
                    {
                        // A piece made only of commas, as in "A;,", yields no conjunctions and
                        // throws below.
                        string[] conjunctions = disjunction.Split(new string[] { Conjunction_Placeholder }, StringSplitOptions.RemoveEmptyEntries);
                        if (conjunctions.Any())
                        {
                            // a sub-composite is needed
                            CompositeFeaturePermission subCP = new CompositeFeaturePermission(JunctionOperator.And);
                            foreach (string conjunction in conjunctions)
                            {
                                subCP.Add(CreateFromPrimitive(conjunction, checkDelegate));
                            }
                            if (subCP.Permissions.Any())
                            {
                                toReturn.Add(subCP);
                            }
                        }
                        else
                        {
                            throw new FeatureExpressionParseException("FeaturePermissionEvalutesToEmptyDisjunction:" +disjunction);
                        }
                    }
                    else
                    {
                        // it's just another subitem of the Or-Composite
                        // don't create CompositePermissions just because, when we don't need one
                        IFeaturePermission conjunction = CreateFromPrimitive(disjunction, checkDelegate);
                        if (conjunction != null)
                        {
                            toReturn.Add(conjunction);
                        }
                    }
                }
                if (!toReturn.Permissions.Any())
                {
                    // no features added. This is the case if the featureExpression is made up of or purely semantically empty content (e.g. ; or ;,;)
                    return null;
                }
                return toReturn;
            }

            // With no operator present, the whole string is a single feature.
            return CreateFromPrimitive(permissionsString, checkDelegate);
        }

        /// <summary>
        /// Creates a primitive <see cref="IFeaturePermission"/> instance from a given substring.
        /// </summary>
        /// <param name="primitive">The substree</param>
        /// <param name="checkDelegate">The check delegate that determines following parameters.</param>
        /// <returns>A <see cref="IFeaturePermission"/> instance representing the given substring.</returns>
        private static IFeaturePermission CreateFromPrimitive(string primitive, FeatureEnabledCheckDelegate checkDelegate)
        {
            primitive = primitive.Trim();
            if (String.Empty == primitive)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }

            // check for negation
            bool negateFeature = primitive.StartsWith("!");

            // Create a CheckRequest instance
            // (also removing the '!' in case of negation)
            string featureName = primitive.Substring(negateFeature ? 1 : 0).Trim();
            // A lone "!" leaves no name and throws.
            if (String.Empty == featureName)
            {
                throw new FeatureExpressionParseException(string.Format("Featurename is empty:'{0}'", primitive));
            }
            return new FeaturePermission(featureName, negateFeature, checkDelegate);
        }
    }
}
