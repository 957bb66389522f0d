/*
 * Thrown by the feature-permission parser for null input or empty feature names.
 */
using System;

namespace DentalConfig
{
    public class FeatureExpressionParseException : Exception
    {
        public FeatureExpressionParseException()
        {
        }
        public FeatureExpressionParseException(string ex)
            : base(ex)
        {
        }
    }
}
