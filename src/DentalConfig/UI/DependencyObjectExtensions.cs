/*
 * Walks up the visual tree from an element, itself included, to the first ancestor of type T, or
 * returns null if there is none.
 */
using System.Windows;
using System.Windows.Media;

namespace DentalConfig.UI;

public static class DependencyObjectExtensions
{
	public static T GetVisualParent<T>(this DependencyObject child)
		where T : Visual
	{
		while (child != null && !(child is T))
		{
			child = VisualTreeHelper.GetParent(child);
		}

		return child as T;
	}
}
