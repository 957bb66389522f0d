using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper
{
	/// <summary>
	/// A ListView control that allows for sorting by columns.
	/// </summary>
	public class SortableListView : ListView
	{
		/// <summary>
		/// The last column on which the list was sorted.
		/// </summary>
		private SortableGridViewColumn _lastSortedOnColumn;

		/// <summary>
		/// The column on which to sort.
		/// </summary>
		private SortableGridViewColumn _sortableGridViewColumn;

		/// <summary>
		/// The second column on which to sort.
		/// </summary>
		private SortableGridViewColumn _sortableGridViewColumnSecondary;

		/// <summary>
		/// The direction in which the list was sorted previously.
		/// </summary>
		private ListSortDirection _lastDirection;

		/// <summary>
		/// The direction in which the list is sorted.
		/// </summary>
		private ListSortDirection _sortDirection;

		/// <summary>
		/// The direction in which the secondary sorting column is sorted.
		/// </summary>
		private ListSortDirection _sortDirectionSecondary;

		/// <summary>
		/// Gets the <see cref="SortableGridViewColumn"/> object at the specified index.
		/// </summary>
		/// <param name="id">The index of the column (from left).</param>
		/// <returns>
		/// <see cref="SortableGridViewColumn"/> if column is sortable. Null if id is out of range or column not sortable.
		/// </returns>
		public SortableGridViewColumn GetSortableGridViewColumn(int id)
		{
			// With no view, or a view other than GridView, there are no columns to look up.
			GridView gv = View as GridView;

			if (gv == null)
				return null;

			GridViewColumnCollection columns = gv.Columns;
			// Negative ids and ids at or past the column count give null instead of throwing.
			if (columns == null || id < 0 || columns.Count <= id)
				return null;

			// A column of another GridViewColumn type at a valid index also gives null.
			return columns[id] as SortableGridViewColumn;
		}

		/// <summary>
		/// Sets the <see cref="SortableGridViewColumn"/> object at the specified index.
		/// </summary>
		/// <param name="id">The index of the column (from left).</param>
		/// <param name="c">The <see cref="SortableGridViewColumn"/> object to apply.</param>
		/// <returns>
		/// True if operation succeeds. False if operation fails (id out of range)
		/// </returns>
		public bool SetSortableGridViewColumn(int id, SortableGridViewColumn c)
		{
			GridView gv = View as GridView;

			if (gv == null)
				return false;

			GridViewColumnCollection columns = gv.Columns;
			// Only an existing index can be replaced. An id equal to the count does not append.
			if (columns == null || id < 0 || columns.Count <= id)
				return false;

			columns[id] = c;

			return true;
		}

		/// <summary>
		/// Removes the specified <see cref="SortableGridViewColumn"/>.
		/// </summary>
		/// <param name="c">The <see cref="SortableGridViewColumn"/> to remove.</param>
		/// <returns>
		/// True if column was found and removed. False otherwise.
		/// </returns>
		public bool RemoveSortableGridViewColumn(SortableGridViewColumn c)
		{
			GridView gv = View as GridView;

			if (gv == null)
				return false;

			// False when the column is not among the view's columns.
			return gv.Columns.Remove(c);
		}

		/// <summary>
		/// Gets or sets the direction in which the sorting is performed.
		/// </summary>
		/// <value>The sort direction.</value>
		public System.ComponentModel.ListSortDirection SortDirection
		{
			get { return _sortDirection; }
			set
			{
				_sortDirection = value;
				// Every assignment re-sorts, even when the direction is unchanged.
				Sort();
			}
		}

		/// <summary>
		/// Gets or sets the secondary sort direction.
		/// </summary>
		/// <value>The secondary sort direction.</value>
		public System.ComponentModel.ListSortDirection SortDirectionSecondary
		{
			get { return _sortDirectionSecondary; }
			set
			{
				_sortDirectionSecondary = value;
				Sort();
			}
		}

		/// <summary>
		/// Gets or sets the sort column.
		/// </summary>
		/// <value>The sort column.</value>
		public SortableGridViewColumn SortColumn
		{
			get { return _sortableGridViewColumn; }
			set
			{
				// Assigning the column that is already set does nothing: no re-sort, and the
				// direction is kept.
				if (_sortableGridViewColumn != value)
				{
					_sortableGridViewColumn = value;

					if (_sortableGridViewColumn != null)
					{
						// A newly chosen column starts in its own default direction. Setting null
						// keeps the previous direction.
						_sortDirection = _sortableGridViewColumn.SortDirectionDefault;
					}
					// This also runs for null, which removes the primary sort and resets the old
					// column's header.
					Sort();
				}
			}
		}

		/// <summary>
		/// Gets or sets the secondary sort column.
		/// </summary>
		/// <value>The secondary sort column.</value>
		public SortableGridViewColumn SortColumnSecondary
		{
			get { return _sortableGridViewColumnSecondary; }
			set
			{
				if (_sortableGridViewColumnSecondary != value)
				{
					_sortableGridViewColumnSecondary = value;

					if (_sortableGridViewColumnSecondary != null)
					{
						// A new secondary column starts in its own default direction.
						_sortDirectionSecondary = _sortableGridViewColumnSecondary.SortDirectionDefault;
					}
					Sort();
				}
			}
		}


		/// <summary>
		/// Occurs when [column sorted].
		/// </summary>
		public event ColumnSortedHandler ColumnSorted;

		/// <summary>
		/// Gets or sets the column header sorted ascending template.
		/// </summary>
		/// <value>The column header sorted ascending template.</value>
		public string ColumnHeaderSortedAscendingTemplate { get { return (string)GetValue(ColumnHeaderSortedAscendingTemplateProperty); } set { SetValue(ColumnHeaderSortedAscendingTemplateProperty, value); } }

		/// <summary>
		/// Gets or sets the column header sorted in descending order template.
		/// </summary>
		/// <value>The column header sorted descending template.</value>
		public string ColumnHeaderSortedDescendingTemplate { get { return (string)GetValue(ColumnHeaderSortedDescendingTemplateProperty); } set { SetValue(ColumnHeaderSortedDescendingTemplateProperty, value); } }

		/// <summary>
		/// Gets or sets the template used for columns that are not sorted.
		/// </summary>
		/// <value>The column header not sorted template.</value>
		public string ColumnHeaderNotSortedTemplate { get { return (string)GetValue(ColumnHeaderNotSortedTemplateProperty); } set { SetValue(ColumnHeaderNotSortedTemplateProperty, value); } }

		/// <summary>
		/// The column header sorted ascending template DependencyProperty
		/// </summary>
		public static readonly DependencyProperty ColumnHeaderSortedAscendingTemplateProperty =
			DependencyProperty.Register("ColumnHeaderSortedAscendingTemplate", typeof(string), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateArrowUp"));

		/// <summary>
		/// The column header sorted descending template DependencyProperty
		/// </summary>
		public static readonly DependencyProperty ColumnHeaderSortedDescendingTemplateProperty =
			DependencyProperty.Register("ColumnHeaderSortedDescendingTemplate", typeof(string), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateArrowDown"));

		/// <summary>
		/// The header not sorted template DependencyProperty
		/// </summary>
		public static readonly DependencyProperty ColumnHeaderNotSortedTemplateProperty =
			DependencyProperty.Register("ColumnHeaderNotSortedTemplate", typeof(string), typeof(SortableListView), new UIPropertyMetadata("SortableGridView_HeaderTemplateTransparent"));

		/// <summary>
		/// Raises the <see cref="E:System.Windows.FrameworkElement.Initialized"/> event. This method is invoked whenever <see cref="P:System.Windows.FrameworkElement.IsInitialized"/> is set to true internally.
		/// </summary>
		/// <param name="e">A <see cref="T:System.Windows.RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnInitialized(EventArgs e)
		{
			// add handler for column header click:
			this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));

			// call base method:
			base.OnInitialized(e);
		}

		/// <summary>
		/// Sorts by default column.
		/// </summary>
		public void SortByDefaultColumn()
		{
			GridView gv = View as GridView;

			if (gv == null)
			{
				return;
			}

			SortableGridViewColumn c = null;

			// The first sortable column flagged as default wins.
			foreach (GridViewColumn gc in gv.Columns)
			{
				c = gc as SortableGridViewColumn;

				if (c != null)
				{
					if (c.IsDefaultSortColumn)
					{
						break;
					}
					else
					{
						// Without this reset, a sortable non-default last column would stay in c
						// and be chosen.
						c = null;
					}
				}
			}

			// With no default column this assigns null, which clears the primary sort if one was
			// set.
			this.SortColumn = c;
		}

		/// <summary>
		/// Event handler for GridViewColumnHeaderClick event. It sets the SortColumn and SortDirection to
		/// values specific to column clicked.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			// Click is a bubbling ButtonBase event, so clicks from buttons inside the rows also
			// arrive here. Only column headers are handled.
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

			if (headerClicked != null)
			{
				// The padding header fills the space right of the last column and has no column to
				// sort on.
				if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
				{
					SortableGridViewColumn sgvc = headerClicked.Column as SortableGridViewColumn;

					if (sgvc != null)
					{
						// A different column starts in its default direction. Clicking the same
						// column again flips the direction.
						if (sgvc != _lastSortedOnColumn)
						{
							// This writes the field directly so it does not trigger a sort of its
							// own. The SortColumn setter then sorts.
							_sortDirection = sgvc.SortDirectionDefault;
							this.SortColumn = sgvc;
						}
						else
						{
							// This toggles from the direction last applied by Sort, so Ascending
							// becomes Descending and back.
							this.SortDirection = this._lastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads the specified data template.
		/// </summary>
		/// <param name="name">The name of the data template.</param>
		/// <returns>DataTemplate loaded. NULL if failed to load.</returns>
		public DataTemplate LoadDataTemplate(string name)
		{
			return VisualTreeConfigurator.LoadDataTemplate(this, name);
		}

		/// <summary>
		/// Raises the <see cref="E:ColumnSorted"/> event.
		/// </summary>
		/// <param name="newColumn">New column on which the view is sorted.</param>
		protected void OnColumnSorted(SortableGridViewColumn newColumn)
		{
			// Raise the event
			if (ColumnSorted != null)
			{
				ColumnSorted(newColumn);
			}
		}

		/// <summary>
		/// Sorts the view by the sort column and the secondary sort column.
		/// </summary>
		public void Sort()
		{
			// With no ItemsSource there is no default view. Then nothing is sorted, no header
			// changes, and ColumnSorted is not raised.
			ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource);
			if (view is null)
				return;

			// Generate SortDescription for each column
			// you want sorted from highest priority
			// to lowest

			SortableGridViewColumn column = SortColumn;

			// Descriptions are rebuilt on every call. The order in which they are added is the
			// sort priority.
			view.SortDescriptions.Clear();

			if (column != null)
			{
				// A column that disallows sorting or names no property counts as no primary sort:
				// it gets no description and no arrow.
				if ((column.AllowSorting == false) || (string.IsNullOrEmpty(column.SortPropertyName) == true))
				{
					column = null;
				}
				else
				{
					view.SortDescriptions.Add(new SortDescription(column.SortPropertyName, this.SortDirection));
				}
			}

			// This is added after the primary, so it only orders rows that tie on the primary. It
			// is the only key when no valid primary exists. Its header never gets an arrow.
			if (SortColumnSecondary != null)
			{
				view.SortDescriptions.Add(new SortDescription(SortColumnSecondary.SortPropertyName, this.SortDirectionSecondary));
			}

			if (column != null)
			{
				if (SortDirection == ListSortDirection.Ascending)
				{
					// Set header template to show upward arrow
					column.HeaderTemplate = LoadDataTemplate(ColumnHeaderSortedAscendingTemplate);
				}
				else
				{
					// Set header template to show downward arrow
					column.HeaderTemplate = LoadDataTemplate(ColumnHeaderSortedDescendingTemplate);
				}
			}

			if (_lastSortedOnColumn != null)
			{
				// The old column is reset only when it lost the primary sort. The same column
				// keeps the arrow just set.
				if (_lastSortedOnColumn != column)
				{
					// Reset last sorted column's header template if sorting is done on a new column
					_lastSortedOnColumn.HeaderTemplate = LoadDataTemplate(ColumnHeaderNotSortedTemplate);
				}
			}

			// This is null when no valid primary exists, so the next header click counts as a new
			// column.
			_lastSortedOnColumn = column;

			// Listeners receive null when no primary sort applies.
			OnColumnSorted(column);

			// This is stored for the header click handler, which toggles from it.
			_lastDirection = SortDirection;

			// Refresh/re-sort
			view.Refresh();
		}
	}

	/// <summary>
	/// Resources for Vista-like <see cref="SplitButton"/>.
	/// </summary>
	public class SplitButtonResources
	{

		/// <summary>
		/// Gets the vista split button style key.
		/// </summary>
		/// <value>The vista split button style key.</value>
		public static ComponentResourceKey VistaSplitButtonStyleKey { get { return new ComponentResourceKey(typeof(SplitButtonResources), "vistaSplitButtonStyle"); } }
	}
}
