/*
 * Values count up implicitly from Undefined (0) to SubstructureScan (10), so inserting a member
 * renumbers every member after it.
 */
namespace dorlaNia.Model
{
  public enum ImplantTypes
  {
    Undefined = 0,
    None,
    StockAbutment,
    CustomAbutment,
    WithoutAbutment,
    CustomAbutmentWithImport,
    WithoutAbutmentWithImport,
    CustomAbutmentManual,
    WithoutAbutmentManual,
    PostAndCore,
    SubstructureScan
  }
}
