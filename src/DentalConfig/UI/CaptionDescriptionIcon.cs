/*
 * Bundles three keyword strings and reports whether any of them is null, empty or whitespace only.
 */
namespace DentalConfig.UI;

public struct CaptionDescriptionIcon
{
	public string CaptionKeyword { get; set; }
	public string DescriptionKeyword { get; set; }
	public string IconKeyword { get; set; }

	public bool HasAtLeastOneNullOrWhiteSpaceKeyword => string.IsNullOrWhiteSpace(CaptionKeyword) || string.IsNullOrWhiteSpace(DescriptionKeyword) || string.IsNullOrWhiteSpace(IconKeyword);
}
