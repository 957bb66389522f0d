/*
 * Animates a WPF Image by cycling its Source through a list of bitmaps, controlled by attached
 * properties. Setting Name on an Image looks up the matching bitmaps and stores them in a private
 * attached property. It then builds a looping key-frame animation, at once if the image is already
 * loaded, otherwise on its Loaded event. TimePerFrame is read only when that animation is built.
 * Clearing Name to null or empty stops the animation and drops the stored bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace DentalGUIHelper
{
    public class ImageSequence: DependencyObject
    {
        /// <summary>
        /// Changing this value is what starts or stops the animation. Setting it on anything other
        /// than an Image is accepted but does nothing.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached(
                                                        "Name",
                                                        typeof(string),
                                                        typeof(ImageSequence),
                                                        new PropertyMetadata
                                                        {
                                                            DefaultValue = null,
                                                            PropertyChangedCallback = (obj, changeEvent) =>
                                                            {
                                                                var newValue = (string)changeEvent.NewValue;
                                                                var image = obj as Image;
                                                                if (image == null)
                                                                    return;

                                                                if (!string.IsNullOrEmpty(newValue))
                                                                {
                                                                    if (changeEvent.OldValue != changeEvent.NewValue)
                                                                    {
                                                                        // The lookup receives the name plus the image's
                                                                        // current Width and Height truncated to int, so the
                                                                        // size in effect when Name is set is what gets
                                                                        // passed.
                                                                        var icons = DentalConfig.ConfigBase.Icon.GetIconsStartingWith(newValue,
                                                                                                                (int)image.Width,
                                                                                                                (int)image.Height);
                                                                        SetImageSequence(image, icons);

                                                                        // Before load, the animation is deferred to Loaded,
                                                                        // and removing the handler first keeps repeated Name
                                                                        // changes from subscribing it twice. The handler
                                                                        // stays attached, so each later Loaded of the image
                                                                        // rebuilds the animation from the sequence stored at
                                                                        // that time.
                                                                        if (!image.IsLoaded)
                                                                        {
                                                                            image.Loaded -= (ImageSequenceName_Loaded);
                                                                            image.Loaded += (ImageSequenceName_Loaded);
                                                                        }
                                                                        else
                                                                        {
                                                                            StartAnimation(ref image);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Stopping first lets Source fall back to its
                                                                    // non-animated value. The stored list is then
                                                                    // cleared, so a later Loaded finds nothing to start.
                                                                    StopAnimation(ref image);
                                                                    SetImageSequence(image, null);
                                                                }
                                                            }
                                                        });

        public static string GetName(DependencyObject obj)
        {
            return (string)obj.GetValue(NameProperty);
        }
        public static void SetName(DependencyObject obj, string value)
        {
            obj.SetValue(NameProperty, value);
        }



        /// <summary>
        /// Milliseconds per frame, 1000 by default. No change callback is registered, so a new
        /// value only applies the next time StartAnimation runs.
        /// </summary>
        public static readonly DependencyProperty TimePerFrameProperty = DependencyProperty.RegisterAttached(
                                                        "TimePerFrame",
                                                        typeof(int),
                                                        typeof(ImageSequence),
                                                        new PropertyMetadata
                                                        {
                                                            DefaultValue = 1000
                                                        });
        public static int GetTimePerFrame(DependencyObject obj)
        {
            return (int)obj.GetValue(TimePerFrameProperty);
        }
        public static void SetTimePerFrame(DependencyObject obj, int value)
        {
            obj.SetValue(TimePerFrameProperty, value);
        }


        /// <summary>
        /// Per-Image storage for the bitmaps found for Name, read later by StartAnimation.
        /// </summary>
        static readonly DependencyProperty ImageSequenceProperty = DependencyProperty.RegisterAttached(
                                                        "ImageSequence",
                                                        typeof(List<BitmapSource>),
                                                        typeof(ImageSequence),
                                                        new PropertyMetadata
                                                        {
                                                            DefaultValue = null,
                                                        });
        static List<BitmapSource> GetImageSequence(DependencyObject obj)
        {
            return (List<BitmapSource>)obj.GetValue(ImageSequenceProperty);
        }
        static void SetImageSequence(DependencyObject obj, List<BitmapSource> value)
        {
            obj.SetValue(ImageSequenceProperty, value);
        }


        /// <summary>
        /// Runs for an Image whose Name was set before it loaded; other senders are ignored.
        /// </summary>
        private static void ImageSequenceName_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Image image))
                return;

            StartAnimation(ref image);
        }


        private static void StartAnimation(ref Image image)
        {
            var icons = GetImageSequence(image);
            var timePerFrame = GetTimePerFrame(image);

            // With no frames or a non-positive interval, no animation is built and Source is left
            // as it is.
            if (icons == null || icons.Count == 0 || timePerFrame <= 0)
                return;

            var animation = new ObjectAnimationUsingKeyFrames
            {
                RepeatBehavior = RepeatBehavior.Forever
            };

            var keyFrames = new ObjectKeyFrameCollection();
            for (var i = 0; i < icons.Count; i++)
            {
                // Frame i starts at timePerFrame * i. With 3 bitmaps at 1000 ms, the key times are
                // 0, 1000 and 2000 ms.
                keyFrames.Add(new DiscreteObjectKeyFrame(icons[i], KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(timePerFrame * i))));
            }
            // This extra frame repeats the first bitmap at timePerFrame * count, which sets the
            // animation's length so the last bitmap also shows for a full interval. With 3 bitmaps
            // at 1000 ms, the loop lasts 3000 ms and restarts on bitmap 0.
            keyFrames.Add(new DiscreteObjectKeyFrame(icons[0], KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(timePerFrame * icons.Count))));

            animation.KeyFrames = keyFrames;
            // The animation overrides Source while it runs, and a new call replaces any animation
            // already on the property.
            image.BeginAnimation(Image.SourceProperty, animation);
        }


        private static void StopAnimation(ref Image image)
        {
            // Passing null removes the animation so Source returns to its non-animated value.
            image.BeginAnimation(Image.SourceProperty, null);
        }
    }
}
