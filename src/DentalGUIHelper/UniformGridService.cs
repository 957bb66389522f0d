/*
 * Adds MaxColumns and MaxRows attached properties that cap a UniformGrid's Columns or Rows at its
 * child count. A change removes any earlier hooks and then does one of three things: it clears the
 * grid's value on null, waits for Loaded, or starts at once. Starting caches one LayoutUpdated
 * delegate per grid in a separate attached property, so the same instance can be detached later.
 * It then subscribes that delegate and computes the value, and every later layout pass recomputes
 * min(child count, cap). Columns and rows keep separate handlers and work independently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace DentalGUIHelper
{


	public class UniformGridService
	{
		#region MaxColumns

		// EventHandler - used for cleanly detaching an event handler when property is changed
		public static readonly DependencyProperty MaxColumnsLayoutUpdatedHandlerProperty =
			DependencyProperty.RegisterAttached("MaxColumnsLayoutUpdatedHandler", typeof(EventHandler), typeof(UniformGridService), new FrameworkPropertyMetadata(null));

		public static EventHandler GetMaxColumnsLayoutUpdatedHandler(DependencyObject obj)
		{
			return (EventHandler)obj.GetValue(MaxColumnsLayoutUpdatedHandlerProperty);
		}

		public static void SetMaxColumnsLayoutUpdatedHandler(DependencyObject obj, EventHandler value)
		{
			obj.SetValue(MaxColumnsLayoutUpdatedHandlerProperty, value);
		}

		/// <summary>
		/// Null means no cap. The change callback ignores any target that is not a UniformGrid.
		/// </summary>
		public static readonly DependencyProperty MaxColumnsProperty =
			DependencyProperty.RegisterAttached("MaxColumns", typeof(int?), typeof(UniformGridService), new FrameworkPropertyMetadata(null, MaxColumns_Changed));

		public static int? GetMaxColumns(DependencyObject obj)
		{
			return (int?)obj.GetValue(MaxColumnsProperty);
		}

		public static void SetMaxColumns(DependencyObject obj, int? value)
		{
			obj.SetValue(MaxColumnsProperty, value);
		}

		private static void MaxColumns_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is UniformGrid uniformGrid))
				return;

			// Both hooks are removed first, so changing the value repeatedly never leaves a
			// pending Loaded handler or a second LayoutUpdated subscription behind.
			uniformGrid.Loaded -= MaxColumns_Loaded;
			uniformGrid.LayoutUpdated -= GetMaxColumnsLayoutUpdatedHandler(uniformGrid);

			if (e.NewValue == null)
			{
				// ClearValue removes the local Columns value, so the grid falls back to its styled
				// or default column count.
				uniformGrid.ClearValue(UniformGrid.ColumnsProperty);
				return;
			}

			// Before the grid is loaded, the calculation is deferred to MaxColumns_Loaded. That
			// handler unhooks itself, so it runs once per setting.
			if (!uniformGrid.IsLoaded)
			{
				uniformGrid.Loaded += MaxColumns_Loaded;
				return;
			}
				
			InitializeMaxColumnCalculation(uniformGrid);

		}

		private static void MaxColumns_Loaded(object sender, RoutedEventArgs e)
		{
			if (!(sender is UniformGrid uniformGrid))
				return;

			uniformGrid.Loaded -= MaxColumns_Loaded;

			InitializeMaxColumnCalculation(uniformGrid);
		}

		private static void InitializeMaxColumnCalculation(UniformGrid uniformGrid)
		{
			if (uniformGrid == null)
				return;

			// The delegate is created once per grid and cached, because an event handler can only
			// be detached by passing the same delegate instance that was attached.
			if (GetMaxColumnsLayoutUpdatedHandler(uniformGrid) is not EventHandler onLayoutUpdatedHandler)
			{
				//create a EventHandler that performs the calculation to get a cached handler object
				onLayoutUpdatedHandler = delegate (object o, EventArgs e) { CalculateColumns(uniformGrid); };
				SetMaxColumnsLayoutUpdatedHandler(uniformGrid, onLayoutUpdatedHandler);
			}

			// Removing the handler before adding it keeps exactly one subscription even when this
			// method runs again for the same grid.
			uniformGrid.LayoutUpdated -= onLayoutUpdatedHandler;
			uniformGrid.LayoutUpdated += onLayoutUpdatedHandler;

			CalculateColumns(uniformGrid);
		}

		private static void CalculateColumns(UniformGrid uniformGrid)
		{
			if (uniformGrid == null)
				return;

			// The cap may have been set back to null since the handler was attached. In that case
			// Columns is cleared instead of computed.
			if (GetMaxColumns(uniformGrid) is not int maxColumns)
			{
				uniformGrid.ClearValue(UniformGrid.ColumnsProperty);
				return;
			}

			// With 7 children and MaxColumns 3, the grid gets 3 columns. With 2 children it gets
			// 2, so no empty columns appear. With no children Columns becomes 0, which UniformGrid
			// treats as automatic.
			uniformGrid.Columns = Math.Min(uniformGrid.Children.Count, maxColumns);


		}
		#endregion

		#region MaxRows
		//comments are same as MaxColumns
		public static readonly DependencyProperty MaxRowsLayoutUpdatedHandlerProperty =
			DependencyProperty.RegisterAttached("MaxRowsLayoutUpdatedHandler", typeof(EventHandler), typeof(UniformGridService), new FrameworkPropertyMetadata(null));

		public static EventHandler GetMaxRowsLayoutUpdatedHandler(DependencyObject obj)
		{

			return (EventHandler)obj.GetValue(MaxRowsLayoutUpdatedHandlerProperty);
		}

		public static void SetMaxRowsLayoutUpdatedHandler(DependencyObject obj, EventHandler value)
		{
			obj.SetValue(MaxRowsLayoutUpdatedHandlerProperty, value);
		}

		public static readonly DependencyProperty MaxRowsProperty =
			DependencyProperty.RegisterAttached("MaxRows", typeof(int?), typeof(UniformGridService), new FrameworkPropertyMetadata(null, MaxRows_Changed));

		public static int? GetMaxRows(DependencyObject obj)
		{
			return (int?)obj.GetValue(MaxRowsProperty);
		}

		public static void SetMaxRows(DependencyObject obj, int? value)
		{
			obj.SetValue(MaxRowsProperty, value);
		}

		private static void MaxRows_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is UniformGrid uniformGrid))
				return;

			// This follows the same sequence as the MaxColumns callback, but it acts on Rows
			// through its own cached handler and Loaded hook.
			uniformGrid.Loaded -= MaxRows_Loaded;
			uniformGrid.LayoutUpdated -= GetMaxRowsLayoutUpdatedHandler(uniformGrid);

			if (e.NewValue == null)
			{
				uniformGrid.ClearValue(UniformGrid.RowsProperty);
				return;
			}

			if (!uniformGrid.IsLoaded)
			{
				uniformGrid.Loaded += MaxRows_Loaded;
				return;
			}
			InitializeMaxRowCalculation(uniformGrid);

		}

		private static void MaxRows_Loaded(object sender, RoutedEventArgs e)
		{
			if (!(sender is UniformGrid uniformGrid))
				return;

			uniformGrid.Loaded -= MaxRows_Loaded;

			InitializeMaxRowCalculation(uniformGrid);
		}

		private static void InitializeMaxRowCalculation(UniformGrid uniformGrid)
		{

			if (uniformGrid == null)
				return;

			if (GetMaxRowsLayoutUpdatedHandler(uniformGrid) is not EventHandler onLayoutUpdatedHandler)
			{
				onLayoutUpdatedHandler = delegate (object o, EventArgs e) { CalculateRows(uniformGrid); };
				SetMaxRowsLayoutUpdatedHandler(uniformGrid, onLayoutUpdatedHandler);
			}

			uniformGrid.LayoutUpdated -= onLayoutUpdatedHandler;
			uniformGrid.LayoutUpdated += onLayoutUpdatedHandler;

			CalculateRows(uniformGrid);
		}

		private static void CalculateRows(UniformGrid uniformGrid)
		{

			if (uniformGrid == null)
				return;

			if (GetMaxRows(uniformGrid) is not int maxRows)
			{
				uniformGrid.ClearValue(UniformGrid.RowsProperty);
				return;
			}

			// With 5 children and MaxRows 4, the grid gets 4 rows. With 3 children it gets 3.
			uniformGrid.Rows = Math.Min(uniformGrid.Children.Count, maxRows);


		}
		#endregion
	}
}
