/*
 * Logical operator joining feature permission terms; And is the default zero.
 */
namespace DentalConfig
{
  internal enum JunctionOperator
  {
    And = 0,
    Or = 1
  }
}
