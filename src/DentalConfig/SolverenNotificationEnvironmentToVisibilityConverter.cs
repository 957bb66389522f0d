using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DentalGUIHelper;
using Notification = DentalGUIHelper.Notification;

namespace DentalConfig
{
    /// <summary> Value Converter for showing / hiding correct ElementName. </summary>
    public class SolverenNotificationEnvironmentToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// While LastSolverenNotificationEnvironmentId is 0, every element bound through this is
        /// collapsed. For a group whose first item has no environment, only the
        /// "TimestampTextBlock" parameter collapses. Everything else is visible.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CollectionViewGroup collectionViewGroup && collectionViewGroup.Items.Count > 0)
            {
                if (SolverenNotificationEnvironment.LastSolverenNotificationEnvironmentId == 0)
                {
                    return Visibility.Collapsed;
                }

                if (collectionViewGroup.Items[0] is Notification notification)
                {
                    if (notification.SolverenNotificationEnvironment == null)
                    {
                        if (parameter == null)
                        {
                            return Visibility.Visible;
                        }
                        else if (parameter != null && parameter.ToString().Equals("TimestampTextBlock"))
                        {
                            return Visibility.Collapsed;
                        }
                    }
                }
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}//end namespace DentalConfig
