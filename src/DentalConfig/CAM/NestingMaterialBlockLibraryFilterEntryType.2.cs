namespace DentalConfig.CAM
{
  public enum NestingMaterialBlockLibraryFilterEntryType
  {
    HideAlways = -2,
    Hide = -1,
    IgnoreThisFilter = 0,
    Show = +1,
    ShowAlways = +2,
    /// <summary>
    /// Favorite follows ShowAlways, so its implicit value is 3.
    /// </summary>
    Favorite        // Favorite means Show Always and it is favorite... ok this is no bitted flag style. So add favorite as a new value.
  }
}
