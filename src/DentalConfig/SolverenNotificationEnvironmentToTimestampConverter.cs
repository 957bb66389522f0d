/*
 * Formats the environment timestamp of a notification group's first item as a local 24-hour time,
 * for display beside the group.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalGUIHelper;
using Notification = DentalGUIHelper.Notification;

namespace DentalConfig
{
    /// <summary> Value Converter for SolverenNotificationEnvironment Timestamp output. </summary>
    public class SolverenNotificationEnvironmentToTimestampConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is CollectionViewGroup collectionViewGroup && collectionViewGroup.Items.Count > 0 && collectionViewGroup.Items[0] is Notification notification)
                {
                    SolverenNotificationEnvironment solverenNotificationEnvironment = notification.SolverenNotificationEnvironment;

                    // A missing environment yields null, rather than the string.Empty returned for
                    // input that is not a group.
                    if (solverenNotificationEnvironment == null)
                    {
                        return null;
                    }

                    // TimeStampUtc is converted to local time before formatting. HH:mm pads to two
                    // digits and uses the 24-hour clock, so 9:05 p.m. local time shows as 21:05.
                    return solverenNotificationEnvironment.TimeStampUtc.ToLocalTime().ToString("HH:mm");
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
