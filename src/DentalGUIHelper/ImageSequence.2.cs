/*
 * Attached properties that turn an Image into a looping frame animation. Setting Name on an Image
 * loads a list of bitmaps from Icon.GetIconsStartingWith at the image's Width and Height and
 * stores it in the private ImageSequence property. It then starts an ObjectAnimationUsingKeyFrames
 * on Image.Source, right away or once the image is loaded. TimePerFrame gives the milliseconds
 * each frame is shown and is read only when the animation starts. Setting Name to null or empty
 * stops the animation and drops the frames.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System;
using DentalConfig.ConfigBase;

namespace DentalGUIHelper
{
    public class ImageSequence : DependencyObject
    {
        public static readonly DependencyProperty NameProperty = DependencyProperty.RegisterAttached("Name", typeof(string), typeof(ImageSequence), new PropertyMetadata()
        {
            DefaultValue = null,
            PropertyChangedCallback = (obj, changeEvent) =>
            {
                var name = (string)changeEvent.NewValue;
                if (!(obj is Image image)) return;

                if (!string.IsNullOrEmpty(name))
                {

                    if (changeEvent.OldValue != changeEvent.NewValue)
                    {
                        // Frames are fetched only when Name changes, so a later change of Width,
                        // Height or TimePerFrame has no effect until Name changes again.
                        SetImageSequence(image, Icon.GetIconsStartingWith(name, (int)image.Width, (int)image.Height));
                        
                        if (!image.IsLoaded)
                        {
                            // Removing before adding keeps the Loaded handler from being attached
                            // twice when Name changes more than once before loading.
                            image.Loaded -= ImageSequenceName_Loaded;
                            image.Loaded += ImageSequenceName_Loaded;
                        }
                        else
                        {
                            StartAnimation(ref image);
                        }
                    }
                }
                else
                {
                    // Removing the animation lets Source fall back to its own non-animated value.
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
        /// Milliseconds per frame, default 1000; a value of 0 or less keeps the animation from
        /// starting.
        /// </summary>
        public static readonly DependencyProperty TimePerFrameProperty = DependencyProperty.RegisterAttached("TimePerFrame", typeof(int), typeof(ImageSequence), new PropertyMetadata()
        {
            DefaultValue = 1000,
        });


        public static int GetTimePerFrame(DependencyObject obj)
        {
            return (int)obj.GetValue(TimePerFrameProperty);
        }


        public static void SetTimePerFrame(DependencyObject obj, int value)
        {
            obj.SetValue(TimePerFrameProperty, value);
        }

        private static readonly DependencyProperty ImageSequenceProperty = DependencyProperty.RegisterAttached("ImageSequence", typeof(List<BitmapSource>), typeof(ImageSequence), new PropertyMetadata()
        {
            DefaultValue = null,
        });

        private static List<BitmapSource> GetImageSequence(DependencyObject obj)
        {
            return (List<BitmapSource>)obj.GetValue(ImageSequenceProperty);
        }

        private static void SetImageSequence(DependencyObject obj, List<BitmapSource> value)
        {
            obj.SetValue(ImageSequenceProperty, value);
        }



        /// <summary>
        /// Starts the deferred animation once the image is loaded. The handler stays attached, so
        /// it runs again on each later Loaded.
        /// </summary>
        private static void ImageSequenceName_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Image image)) return;
            StartAnimation(ref image);
        }

        private static void StartAnimation(ref Image image)
        {
            var imageSequence = GetImageSequence(image);
            var tpf = GetTimePerFrame(image);
            
            // With no frames or a non-positive frame time nothing is started, and any running
            // animation is left as it is.
            if (imageSequence == null || imageSequence.Count == 0 || tpf <= 0)
                return;

            var anim = new ObjectAnimationUsingKeyFrames()
            {
                RepeatBehavior = RepeatBehavior.Forever
            };

            var keyFrames = new ObjectKeyFrameCollection();
            // Frame i appears at tpf * i ms. The extra key frame repeats frame 0 at the end so the
            // last frame is shown for a full tpf before the loop restarts. With 3 frames and 200
            // ms, frames show at 0, 200 and 400, and the loop lasts 600 ms.
            for (int i = 0; i < imageSequence.Count; i++)
                keyFrames.Add(new DiscreteObjectKeyFrame(imageSequence[i], KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, tpf * i))));
            keyFrames.Add(new DiscreteObjectKeyFrame(imageSequence[0], KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, tpf * imageSequence.Count))));
            anim.KeyFrames = keyFrames;

            image.BeginAnimation(Image.SourceProperty, anim);
        }

        private static void StopAnimation(ref Image image)
        {
            image.BeginAnimation(Image.SourceProperty, null);
        }
    }
}
