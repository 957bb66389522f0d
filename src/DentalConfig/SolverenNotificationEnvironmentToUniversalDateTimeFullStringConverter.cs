/*
 * Formats the environment timestamp of a notification group's first item as a full date and time
 * string in local time.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalGUIHelper;
using Notification = DentalGUIHelper.Notification;

namespace DentalConfig
{
    /// <summary> Value Converter for SolverenNotificationEnvironment Timestamp output. </summary>
    public class SolverenNotificationEnvironmentToUniversalDateTimeFullStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is CollectionViewGroup collectionViewGroup && collectionViewGroup.Items.Count > 0 && collectionViewGroup.Items[0] is Notification notification)
                {
                    SolverenNotificationEnvironment solverenNotificationEnvironment = notification.SolverenNotificationEnvironment;

                    if (solverenNotificationEnvironment == null)
                    {
                        // Returns null for a group without an environment, and string.Empty for
                        // any input that is not a non-empty group of notifications.
                        return null;
                    }

                    // The f standard format is the culture's long date followed by its short time.
                    // It uses the current thread culture, not the converter's culture argument.
                    return solverenNotificationEnvironment.TimeStampUtc.ToLocalTime().ToString("f");
                }
            }

            // converter used for the wrong method
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}//end namespace DentalConfig
