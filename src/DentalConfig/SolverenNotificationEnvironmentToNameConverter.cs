/*
 * Produces the name shown for a notification group from the environment of its first notification.
 * The result is either a shortened path string or, when RevealPath is set, a wrapping TextBlock
 * carrying the full path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DentalGUIHelper;
using Notification = DentalGUIHelper.Notification;

namespace DentalConfig
{
    public class SolverenNotificationEnvironmentToNameConverter : IValueConverter
    {
        /// <summary>
        /// When true, Convert returns a TextBlock holding the full scene or project path instead of
        /// a shortened string.
        /// </summary>
        public bool RevealPath
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value is CollectionViewGroup &&  ((CollectionViewGroup)value).Items.Count > 0 &&   ((CollectionViewGroup)value).Items[0] is Notification)
                {
                    string environmentName = "";

                    // A width of 400 with wrapping lets long paths break across lines. The block
                    // is returned only if a path was written into it.
                    TextBlock fullPathTextBlock= new TextBlock();
                    fullPathTextBlock.TextWrapping = TextWrapping.Wrap;
                    fullPathTextBlock.Width = 400;


                    Notification item = ((CollectionViewGroup)value).Items[0] as Notification;

                    if(item.SolverenNotificationEnvironment == null)
                    {
                        environmentName = ConfigBase.Translation["NotificationNoProjectSceneAssociation"];
                    }

                    // The scene check runs after the project check and overwrites its result, so a
                    // group with both shows the scene. The shortened form keeps only the last path
                    // segment: a SceneName of C:\cases\a.scene becomes ...\a.scene.
                    if(!string.IsNullOrWhiteSpace(item.SolverenNotificationEnvironment?.ProjectName))
                    {
                        if(RevealPath)
                        {
                            environmentName = item.SolverenNotificationEnvironment?.ProjectName;
                            fullPathTextBlock.Text = environmentName;
                        } else
                        {
                            environmentName = "...\\" + Path.GetFileName(item.SolverenNotificationEnvironment?.ProjectName);
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(item.SolverenNotificationEnvironment?.SceneName))
                    {
                        if(RevealPath)
                        {
                            environmentName = item.SolverenNotificationEnvironment?.SceneName;
                            fullPathTextBlock.Text = environmentName;
                        } else
                        {
                            environmentName = "...\\" + Path.GetFileName(item.SolverenNotificationEnvironment?.SceneName);
                        }
                    }

                    // With RevealPath set but no path written, as for a missing environment, the
                    // plain string is returned instead of an empty TextBlock.
                    if (RevealPath && !string.IsNullOrWhiteSpace(fullPathTextBlock.Text))
                    {
                        return fullPathTextBlock;
                    }
                    else
                    {
                        return environmentName;
                    }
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
