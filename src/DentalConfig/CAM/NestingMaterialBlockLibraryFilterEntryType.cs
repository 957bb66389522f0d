/*
 * Filter states: negative values hide, 0 ignores the filter, and positive values show.
 */
namespace DentalConfig.CAM {
    public enum NestingMaterialBlockLibraryFilterEntryType {
        HideAlways=-2,
        Hide=-1,
        IgnoreThisFilter=0,
        Show=1,
        ShowAlways=2,
        Favorite=3
    }
}
