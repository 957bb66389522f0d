/*
 * Attached property that ties a FrameworkElement's MaxHeight to its nearest ancestor Panel. When
 * turned on, it waits until the element is loaded, then binds MaxHeight to a MultiBinding. That
 * binding covers the panel's ActualHeight plus each other child's ActualHeight, top margin and
 * bottom margin, combined by SubtractionMultiConverter with ClampToPositive set. Turning it off
 * clears MaxHeight, which also removes the binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    public class LayoutHelper
    {
        #region AutoMaxHeightFromAvailableSpace

        public static readonly DependencyProperty AutoMaxHeightFromAvailableSpaceProperty = DependencyProperty.RegisterAttached("AutoMaxHeightFromAvailableSpace", typeof(bool), typeof(LayoutHelper), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure, AutoMaxHeightFromAvailableSpace_Changed));

        public static bool GetAutoMaxHeightFromAvailableSpace(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoMaxHeightFromAvailableSpaceProperty);
        }

        public static void SetAutoMaxHeightFromAvailableSpace(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoMaxHeightFromAvailableSpaceProperty, value);
        }

        private static void AutoMaxHeightFromAvailableSpace_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement frameworkElement) || !(e.NewValue is bool val)) return;

            // Any pending Loaded handler is removed first, so repeated changes never leave more
            // than one attached.
            frameworkElement.Loaded -= AutoMaxHeightFromAvailableSpace_Loaded;

            if (val)
            {
                // Setup is deferred to Loaded when the element is not yet loaded; once it is
                // loaded, the binding is set up at once.
                if (!frameworkElement.IsLoaded)
                {
                    frameworkElement.Loaded += AutoMaxHeightFromAvailableSpace_Loaded;
                }
                else
                {
                    SetupAutoMaxHeightFromAvailableSpaceBinding(frameworkElement);
                }
            }
            else
            {
                frameworkElement.ClearValue(FrameworkElement.MaxHeightProperty);
            }
        }

        private static void AutoMaxHeightFromAvailableSpace_Loaded(object sender, RoutedEventArgs e)
        {
            // The property is checked again because it may have been turned off after the handler
            // was attached.
            if (!(sender is FrameworkElement frameworkElement) || !GetAutoMaxHeightFromAvailableSpace(frameworkElement)) return;

            SetupAutoMaxHeightFromAvailableSpaceBinding(frameworkElement);
        }

        private static void SetupAutoMaxHeightFromAvailableSpaceBinding(FrameworkElement frameworkElement)
        {
            frameworkElement.Loaded -= AutoMaxHeightFromAvailableSpace_Loaded;

            // The nearest ancestor Panel is found by UIHelper.FindParent; when there is none,
            // MaxHeight is left unbound.
            var baseControl = UIHelper.FindParent<Panel>(frameworkElement);
            if (baseControl == null) return;

            var mpBinding = new MultiBinding
            {
                Converter = new SubtractionMultiConverter
                {
                    ClampToPositive = true,
                }
            };

            // The panel height is the first value in the binding. The sibling values follow in
            // child order, three per sibling: height, top margin, bottom margin.
            mpBinding.Bindings.Add(new Binding
            {
                Source = baseControl,
                Path = new PropertyPath(FrameworkElement.ActualHeightProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            });

            // Siblings are collected once, here, so children added to or removed from the panel
            // later are not in the binding. Children that are not FrameworkElements, and the
            // element itself, are skipped.
            foreach (var child in baseControl.Children)
            {
                if (!(child is FrameworkElement fe) || fe == frameworkElement) continue;
                mpBinding.Bindings.Add(new Binding
                {
                    Source = fe,
                    Path = new PropertyPath(FrameworkElement.ActualHeightProperty),
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
                mpBinding.Bindings.Add(new Binding("Margin.Top")
                {
                    Source = fe,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
                mpBinding.Bindings.Add(new Binding("Margin.Bottom")
                {
                    Source = fe,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
            }


            frameworkElement.SetBinding(FrameworkElement.MaxHeightProperty, mpBinding);
        }
        #endregion
    }
}
