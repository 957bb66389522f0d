/*
 * Applies a bound predicate as the Filter of the default collection view behind an ItemsControl's
 * ItemsSource, and reapplies it when the predicate, the items source or the control's loading
 * changes. OnAttached subscribes to ItemsSource changes through a DependencyPropertyDescriptor and
 * to Loaded and Unloaded. Every one of these paths ends in UpdateFilter. On Unloaded or detaching,
 * Cleanup drops the ItemsSource subscription and sets the view's filter back to null.
 */
using Microsoft.Xaml.Behaviors;
using DentalConfig.TypeExtensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DentalGUIHelper
{
	public class CollectionViewBehavior : Behavior<ItemsControl>
	{
		/// <summary>
		/// Changes go through OnFilterChanged, so binding a new predicate reapplies it at once when
		/// the control already has a source.
		/// </summary>
		public static readonly DependencyProperty FilterProperty
		= DependencyProperty.Register("Filter", typeof(Predicate<object>), typeof(CollectionViewBehavior), new PropertyMetadata(OnFilterChanged));

		public Predicate<object> Filter
		{
			get { return (Predicate<object>)GetValue(FilterProperty); }
			set { SetValue(FilterProperty, value); }
		}

		/// <summary>
		/// Kept so Cleanup can remove the same ValueChanged handler; set to null once cleaned up.
		/// </summary>
		System.ComponentModel.DependencyPropertyDescriptor? _dependencyPropertyDescriptor;

		protected override void OnAttached()
		{
			this._dependencyPropertyDescriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ItemsControl));
			if (this._dependencyPropertyDescriptor != null)
			{
				this._dependencyPropertyDescriptor.AddValueChanged(this.AssociatedObject, OnItemsSourceChanged);
			}

			this.AssociatedObject.Loaded += AssociatedObject_Loaded;
			HookupUnloaded();

			// When Filter or ItemsSource is not there yet, OnFilterChanged or OnItemsSourceChanged
			// applies the filter later.
			if (this.Filter == null) return;
			if (this.AssociatedObject.ItemsSource == null) return;
			UpdateFilter(this.Filter);
		}

		protected override void OnDetaching()
		{
			Cleanup();
			this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
			this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
		}

		private static void OnFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var behavior = d.As<CollectionViewBehavior>();
			// Filter can be set before the behavior is attached, while AssociatedObject is still
			// null; OnAttached applies it then.
			if (behavior.AssociatedObject == null) return;
			if (behavior.AssociatedObject.ItemsSource == null) return;
			behavior.UpdateFilter(behavior.Filter);
		}

		/// <summary>
		/// Removing before adding leaves exactly one Unloaded subscription, even when this runs
		/// from both OnAttached and Loaded.
		/// </summary>
		void HookupUnloaded()
		{
			this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
			this.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
		}

		private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
		{
			Cleanup();
			this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
			this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
		}

		private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
		{
			HookupUnloaded();
			if (this.AssociatedObject.ItemsSource == null) return;
			UpdateFilter(this.Filter);
		}

		private void OnItemsSourceChanged(object sender, EventArgs e)
		{
			if (this.AssociatedObject.ItemsSource == null) return;
			UpdateFilter(this.Filter);
		}

		private void Cleanup()
		{
			if (_dependencyPropertyDescriptor != null) _dependencyPropertyDescriptor.RemoveValueChanged(this.AssociatedObject, OnItemsSourceChanged);
			_dependencyPropertyDescriptor = null;

			// GetDefaultView needs a source, so there is no view to reset when ItemsSource is
			// null.
			if (this.AssociatedObject.ItemsSource == null) return;
			UpdateFilter(null);
		}

		private void UpdateFilter(Predicate<object>? filter)
		{
			// The default view is shared per collection, so the filter affects every control
			// showing that collection through its default view; Refresh reruns the predicate over
			// all items, and a null filter shows every item.
			var collectionView = CollectionViewSource.GetDefaultView(this.AssociatedObject.ItemsSource);
			collectionView.Filter = filter;
			collectionView.Refresh();
		}
	}
}
