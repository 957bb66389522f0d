/*
 * Attached property that, when set to true on a FrameworkElement, binds the element's MaxHeight to
 * a MultiBinding. The MultiBinding combines the parent Panel's ActualHeight with each sibling's
 * ActualHeight, Margin.Top and Margin.Bottom through SubtractionMultiConverter, with
 * ClampToPositive set. Setup waits for Loaded if the element is not yet loaded. Setting the
 * property to false clears MaxHeight together with its binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalGUIHelper
{
	public class LayoutHelper
	{
		/// <summary>
		/// AffectsMeasure makes any change to this property trigger a new measure pass.
		/// </summary>
		public static readonly DependencyProperty AutoMaxHeightFromAvailableSpaceProperty = DependencyProperty.RegisterAttached(
			"AutoMaxHeightFromAvailableSpace", typeof(bool), typeof(LayoutHelper),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure,
				AutoMaxHeightFromAvailableSpace_Changed));
                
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
			if (!(d is FrameworkElement frameworkElement) || !(e.NewValue is bool autoMaxHeightFromAvailableSpace)) return;

			// Detaching first means repeated changes never stack Loaded handlers, and a pending
			// setup is dropped when the value turns false.
			frameworkElement.Loaded -= AutoMaxHeightFromAvailableSpace_Loaded;
			if (autoMaxHeightFromAvailableSpace)
			{
				//We are waiting the loaded event if the element is not already ready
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
				// ClearValue removes the MultiBinding as well as any local MaxHeight.
				frameworkElement.ClearValue(FrameworkElement.MaxHeightProperty);
			}
		}

		static void AutoMaxHeightFromAvailableSpace_Loaded(object sender, RoutedEventArgs e)
		{
			// Re-reads the property in case it was turned off before the element loaded.
			if (!(sender is FrameworkElement frameworkElement) ||
				!GetAutoMaxHeightFromAvailableSpace(frameworkElement)) return;

			SetupAutoMaxHeightFromAvailableSpaceBinding(frameworkElement);
		}

		private static void SetupAutoMaxHeightFromAvailableSpaceBinding(FrameworkElement frameworkElement)
		{
			frameworkElement.Loaded -= AutoMaxHeightFromAvailableSpace_Loaded;

			// If the element has no Panel ancestor, MaxHeight is left unset.
			var parent = UIHelper.FindParent<Panel>(frameworkElement);
			if (parent == null)
				return;

			var multiBinding = new MultiBinding();
			multiBinding.Converter = new SubtractionMultiConverter() { ClampToPositive = true };

			//We track changes to our parent panel's height
			multiBinding.Bindings.Add(new Binding()
			{
				Source = parent,
				Path = new PropertyPath(FrameworkElement.ActualHeightProperty),
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			});
			//We track changes to all other children's heights, margin top and margin bottom
			foreach (var childObj in parent.Children)
			{
				// The sibling set is fixed at this point, so children added later are not bound.
				// The binding order is the parent height, then height, top margin and bottom
				// margin for each sibling in panel order.
				if (!(childObj is FrameworkElement child) || child == frameworkElement) continue;

				multiBinding.Bindings.Add(new Binding()
				{
					Source = child,
					Path = new PropertyPath(FrameworkElement.ActualHeightProperty),
					Mode = BindingMode.OneWay,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

				multiBinding.Bindings.Add(new Binding("Margin.Top")
				{
					Source = child,
					Mode = BindingMode.OneWay,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});

				multiBinding.Bindings.Add(new Binding("Margin.Bottom")
				{
					Source = child,
					Mode = BindingMode.OneWay,
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
				});
			}

			frameworkElement.SetBinding(FrameworkElement.MaxHeightProperty, multiBinding);
		}
	}
}
