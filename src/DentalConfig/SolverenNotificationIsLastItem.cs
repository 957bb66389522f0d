using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;   

namespace DentalConfig
{
    /// <summary> Value Converter for determining which SolverenNotification is the last item in the ItemsCollection </summary>
    public class SolverenNotificationIsLastItem : IMultiValueConverter
    {
        /// <summary>
        /// Expects [0] the ItemsControl, [1] the item's ContentPresenter and [2] the group count as
        /// an int. Returns true only when the presenter's data is the last item of some group.
        /// Otherwise it returns UnsetValue, never false, so the binding falls back to its fallback
        /// or default.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Ensure the converter has 3 values and the group count exists.
            if (values != null && values.Length == 3 && values[2] is int groupCount && groupCount > 0)
            {
                // Get the first value - the itemscontrol.
                ItemsControl? itemsControl = values[0] as ItemsControl;

                // Get the second value - the contentpresenter, and cast it and extract its data context.
                object? presentedItem = (values[1] as ContentPresenter)?.DataContext;

                // Find if the contentpresenter is the last item in any of the groups. Return true or flase accordingly.
                var groups = itemsControl?.Items.Groups;

                if (groups == null)
                {
                    return DependencyProperty.UnsetValue;
                }

                foreach (CollectionViewGroup collectionViewGroup in groups)
                {
                    if (Equals(collectionViewGroup.Items.Last(), presentedItem))
                    {
                        return true;
                    }
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object[]? ConvertBack(object value, Type[]? targetTypes, object? parameter, CultureInfo? culture)
        {
            return new object[] { Binding.DoNothing };
        }
    }
}//end namespace DentalConfig
