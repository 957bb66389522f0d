/*
 * A permission term that evaluates to a bool, may be negated, and joins others by And or Or.
 */
namespace DentalConfig {
    internal enum JunctionOperator {
        And = 0,
        Or = 1
    }

    internal interface IFeaturePermission {
        bool Evaluate();
        bool Negate { get; }
        JunctionOperator Operator { get; }
    }
}
