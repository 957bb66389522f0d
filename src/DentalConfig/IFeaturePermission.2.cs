/*
 * Permission term that is evaluated, optionally negated, and joined by And or Or.
 */
namespace DentalConfig
{
  internal interface IFeaturePermission
  {
    bool Evaluate ();

    bool Negate { get; }

    JunctionOperator Operator { get; }
  }
}
