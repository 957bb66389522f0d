/*
 * Turns a notification group from the history view into a translated header word for what its
 * first notification is tied to: a scene, a project or neither.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalGUIHelper;
using Notification = DentalGUIHelper.Notification;

namespace DentalConfig
{
    public class SolverenNotificationEnvironmentToHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Headers are chosen in order, and later matches override earlier ones. A scene
                // name therefore beats a project name, which beats the missing-environment header.
                // An environment with both names blank yields an empty header. A value that is not
                // a group, or an empty group, yields string.Empty.
                if (value is CollectionViewGroup collectionViewGroup && collectionViewGroup.Items.Count > 0 && collectionViewGroup.Items[0] is Notification notification)
                {
                    string historyEnvironmentHeader = "";

                    if (notification.SolverenNotificationEnvironment == null)
                    {
                        historyEnvironmentHeader = ConfigBase.Translation["NotificationHistoryProjectSceneSubHeader"];
                    }
                        
                    if (!string.IsNullOrWhiteSpace(notification.SolverenNotificationEnvironment?.ProjectName))
                    {
                        historyEnvironmentHeader = ConfigBase.Translation["ProjectMenu"];
                    }

                    if (!string.IsNullOrWhiteSpace(notification.SolverenNotificationEnvironment?.SceneName))
                    {
                        historyEnvironmentHeader = ConfigBase.Translation["Scene"];
                    }

                    return historyEnvironmentHeader;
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
