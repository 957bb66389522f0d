using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>A virtualizing that displays items in Column/Row-based layout. 
    ///      If Column = 5, VTP will display a new row every 5 items.
    ///      If Columns = 0 and the orientation is set to vertical, VTP behaves just like a WrapPanel.
    ///      If Rows = 5, VTP will display a new column every 5 items.
    ///      If Rows = 0 and the orientation is set to horizontal, VTP behaves just like a WrapPanel.
    /// IMPORTANT: This panel creates CONTAINERS, not CONTENT presenters. Make sure you generate UIElements 
    ///  (such as a DataTemplate with a Button data template) when setting the ItemsSource.
    /// </summary>
    public class VirtualizingTilePanel : VirtualizingPanel, IScrollInfo
    {
        #region Dependency Properties

        /// <summary>Identifies the ChildWidth dependency property.</summary>
        public static readonly DependencyProperty ChildWidthProperty = DependencyProperty.RegisterAttached("ChildWidth", typeof(double), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>Gets or sets the width of each child element/container.</summary>
        public double ChildWidth { get { return (double)GetValue(ChildWidthProperty); } set { SetValue(ChildWidthProperty, value); } }

        /// <summary>Identifies the ChildHeight dependency property.</summary>
        public static readonly DependencyProperty ChildHeightProperty = DependencyProperty.RegisterAttached("ChildHeight", typeof(double), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(200.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>Gets or sets the height of each child element/container.</summary>
        public double ChildHeight { get { return (double)GetValue(ChildHeightProperty); } set { SetValue(ChildHeightProperty, value); } }

        /// <summary>Identifies the Columns dependency property.</summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), new ValidateValueCallback(ValidateColumns));

        /// <summary>
        /// Negative values are rejected. Zero means the column count is derived from the item
        /// count.
        /// </summary>
        private static bool ValidateColumns(object o)
        {
            var i = (int)o;
            return i >= 0;
        }

        /// <summary>Gets or sets the number of Columns to display for each row.</summary>
        public int Columns { get { return (int)GetValue(ColumnsProperty); } set { SetValue(ColumnsProperty, value); } }

        /// <summary>Identifies the Rows dependency property.</summary>
        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register("Rows", typeof(int), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), new ValidateValueCallback(ValidateRows));

        /// <summary>
        /// Negative values are rejected. Zero means the row count is derived from the item count.
        /// </summary>
        private static bool ValidateRows(object o)
        {
            var i = (int)o;
            return i >= 0;
        }

        /// <summary>Gets or sets the number of Rows to display for each column.</summary>
        public int Rows { get { return (int)GetValue(RowsProperty); } set { SetValue(RowsProperty, value); } }

        /// <summary>Identifies the Orientation dependency property.</summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VirtualizingTilePanel),
            new FrameworkPropertyMetadata(Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange), new ValidateValueCallback(ValidateOrientation));

        /// <summary>
        /// Rejects integers cast to Orientation that are neither member.
        /// </summary>
        private static bool ValidateOrientation(object o)
        {
            var orientation = (Orientation)o;
            return ((orientation == Orientation.Horizontal) || (orientation == Orientation.Vertical));
        }

        /// <summary>Gets or sets a value that indicates the dimension by which child elements are stacked. VTP does not stack in the traditional sense, it uses 
        /// the orientation to determine whether to fill rows first or columns first. 
        /// Horizontal = Fill columns first, Vertical = fill rows first.</summary>
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        #endregion

        #region Methods

        /// <summary>Used by the Framework to inform the panel that item containers have changed. Currently control recycling is not supported.</summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            // Replace, Remove and Move drop the containers at the old position, so child i stays
            // at generator position (i, 0). Other actions are not handled here.
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // Only realized containers are counted, so the count is 0 when none of the
                    // affected items was on screen.
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
            }
        }

        /// <summary>Helper method that extracts a row of data from a 2D array and returns it as a separate 1D array.</summary>
        /// <param name="matrix">The 2D array of integers representing the data to be extracted.</param>
        /// <param name="row">The index of the row to be extracted.</param>
        /// <returns>An array with row.Length entries</returns>
        public static int[] GetRow(int[,] matrix, int row)
        {
            // The array is row-major. For example, row 2 of a 3x4 matrix starts at byte 4 * 4 * 2
            // = 32, and 16 bytes are copied.
            int rowLength = matrix.GetLength(1);

            int[] rowVector = new int[rowLength];

            //uses csharp's built-in block copy method to copy the row from the original
            int sizeOfInt = sizeof(Int32);

            Buffer.BlockCopy(matrix, sizeOfInt * rowLength * row, rowVector, 0, sizeOfInt * rowLength);

            return rowVector;
        }

        /// <summary>In charge of measuring and generating children. Will generate as many children as are on screen and remove any children that are no longer on-screen.</summary>
        /// <param name="availableSize">Available size that parent can give to the child. May be infinity (when a parent is a stack panel). 
        /// If that is the case, we will use the viewport size measured in the previous Arrange pass.</param>
        protected override Size MeasureOverride(Size availableSize)
        {
            // _rows and _columns must be computed before UpdateScrollInfo, because the extent is
            // built from them.
            UpdateComputedValues();
            // GetVisibleRange reads _viewport and _offset, so both must be updated first.
            UpdateScrollInfo(availableSize, false); //must re-calculate viewport size first.

            int[,] currentRange = GetVisibleRange(availableSize);

            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            // The loop is skipped when the range has no columns, for example when the viewport
            // width is 0 and the offset is on a tile edge.
            for (int row = 0, rows = currentRange.GetLength(0); row < rows && currentRange.GetLength(1) > 0; row++)
            {
                int startIndex = currentRange[row, 0]; //start of current row

                //Build a list of our new indices so that we can compare it to the previously built list for comparison
                var rangeChildItems = new System.Collections.Generic.List<int>(GetRow(currentRange, row));
                // Indices in a row increase along the columns in both orientations, so the first
                // -1 starts a run of -1s that lasts to the end of the row.
                int lastPotentiallyRealizedIndex = rangeChildItems.IndexOf(-1);
                // -1 marks cells past the last item; a row that starts with -1 holds no items.
                if (lastPotentiallyRealizedIndex == 0) continue; //no need to realize real elements,
                // Last real item in the row. For example, [10, 11, 12, -1, -1] gives IndexOf 3 and
                // endIndex 12; a row without -1 ends at its last cell.
                int endIndex = rangeChildItems[(lastPotentiallyRealizedIndex > 0 ? lastPotentiallyRealizedIndex : rangeChildItems.Count) - 1]; //end of current row

                GeneratorPosition startPos = generator.GeneratorPositionFromIndex(startIndex);//Generate new containers

                //'childIndex' is used to know where to insert the child in the Children.
                //It is incremented when a new child is inserted.
                int childIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

                // Passing true lets generation start on an already realized container, which
                // GenerateNext then returns with newlyRealized false.
                using (generator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    // GenerateNext advances one item per call, so itemIndex only counts the items
                    // from startIndex to endIndex and is not passed to the generator.
                    for (int itemIndex = startIndex; itemIndex <= endIndex; itemIndex++, childIndex++)
                    {
                        bool newlyRealized;

                        var child = generator.GenerateNext(out newlyRealized) as UIElement;

                        // Containers that were already realized are already in Children and are
                        // only measured again.
                        if (newlyRealized)
                        {
                            // There should never be a scenario where an unrealized child appears to the left of a realized child in a horizontal row.
                            if (childIndex >= children.Count)
                            {
                                AddInternalChild(child);
                            }
                            else
                            {
                                InsertInternalChild(childIndex, child);
                            }

                            // The container is inserted before it is prepared, so the style and
                            // template are applied to a child that is already in the panel.
                            generator.PrepareItemContainer(child);
                        }

                        // Every child is measured at the fixed tile size, whatever its content.
                        child.Measure(GetChildSize());
                    }
                }
            }

            // Clean-up runs after generation so containers realized in this pass are kept, and
            // everything outside currentRange is dropped.
            CleanUpItems(currentRange);
            // Width is capped at the available width and height is not. With infinite available
            // width, the grid width is used.
            return new Size(Math.Min(availableSize.Width, (_columns * ChildWidth)), (_rows * ChildHeight));
        }

        /// <summary>Positions child elements and determines a size for a <see cref="VirtualizingTilePanel" />. 
        ///  VTP is designed to re-arrange children without re-measure being triggered.</summary>
        /// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var generator = ItemContainerGenerator;
            // Passing true means arrange can only shrink the viewport set during measure, so a
            // larger arrange size cannot show cells that were never generated.
            UpdateScrollInfo(finalSize, true);

            for (int childIndex = 0; childIndex < Children.Count; childIndex++)
            {
                var child = Children[childIndex];
                // Child i with offset 0 is the i-th realized container; this maps it back to its
                // item index.
                int index = generator.IndexFromGeneratorPosition(new GeneratorPosition(childIndex, 0));

                ArrangeChild(index, child, finalSize);
            }

            return finalSize;
        }

        /// <summary>Runs through the realized UIElement list, checks to see if their index is contained in the "range" object,
        ///    if it is missing, the UIElement is removed.</summary>
        /// <param name="range">A 2D array of generic objects that contains the indices that correspond to elements that should be currently displayed.</param>
        private void CleanUpItems(int[,] range)
        {
            var children = InternalChildren;
            var generator = ItemContainerGenerator;

            // Convert the 2d range into an array of the contents.
            int[] prunedRange = new int[range.GetLength(0) * range.GetLength(1)];

            // Flattens the range row by row. The -1 entries are copied too and never match,
            // because a realized container always has a real item index.
            Buffer.BlockCopy(range, 0, prunedRange, 0, prunedRange.Length * sizeof(int));

            // Go through all the visible children of the panel 
            // and remove all those that are not within in the range.
            for (int index = children.Count - 1; index >= 0; index--)
            {
                var childGeneratorPos = new GeneratorPosition(index, 0);
                int itemIndex = generator.IndexFromGeneratorPosition(childGeneratorPos);

                if (!prunedRange.Contains(itemIndex))
                {
                    // The generator and InternalChildren drop the same position together, so child
                    // i keeps matching generator position (i, 0) as ArrangeOverride expects.
                    generator.Remove(childGeneratorPos, 1);

                    RemoveInternalChildRange(index, 1);
                }
            }
        }

        /// <summary>Calculates extent based on number of items per row/col and size of the children. 
        ///    The extent is the distance from the left edge of the panel to the right edge.</summary>
        /// <param name="availableSize">Size of client area. VTP allocates space based on it's children as well.</param>
        /// <param name="itemCount">Number of children in the panel.</param>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            // The extent comes from the computed grid, not from the item count. For example, 5
            // columns of 200 give 1000 wide.
            return new Size((_columns * ChildWidth), (_rows * ChildHeight));
        }

        /// <summary>Calculates which children are currently visible based on the size of the client area.</summary>
        /// <param name="s">The client area</param>
        private int[,] GetVisibleRange(Size s)
        {
            // First tile under the scroll offset. For example, offset 450 with tile height 200
            // gives row 2.
            int firstRow = (int)Math.Floor(_offset.Y / ChildHeight);
            int firstCol = (int)Math.Floor(_offset.X / ChildWidth);

            // Adds the partly scrolled-off top row. For example, offset 450, tile 200 and viewport
            // 500 give ceil((50 + 500) / 200) = 3 rows, capped at _rows; an infinite viewport
            // gives all rows.
            int rows = double.IsInfinity(_viewport.Height)
                ? _rows
                : Math.Min(_rows, (int)Math.Ceiling(((_offset.Y % ChildHeight) + _viewport.Height) / ChildHeight));

            int columns = double.IsInfinity(_viewport.Width)
                ? _columns
                : Math.Min(_columns, (int)Math.Ceiling(((_offset.X % ChildWidth) + _viewport.Width) / ChildWidth));

            int[,] range = new int[rows, columns];

            var itemsControl = ItemsControl.GetItemsOwner(this);

            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            int id = 0;

            //Horizontal is set to start from a new row after filling columns
            //Vertical is set to start from a new column after filling rows
            if (Orientation == Orientation.Horizontal)
            {
                // Horizontal numbers items row by row. For example, with _columns 5, firstRow 2
                // and firstCol 1, index is 11, and cell (row 1, col 2) is 11 + 5 + 2 = 18.
                int index = (firstRow * _columns) + firstCol;

                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < columns; col++)
                    {
                        id = index + (_columns * row) + col;

                        // Cells past the last item are marked -1.
                        range[row, col] = id < itemCount ? id : -1;
                    }
                }
            }
            else
            {
                // Vertical numbers items column by column. For example, with _rows 4, firstCol 3
                // and firstRow 1, index is 13, and cell (row 2, col 1) is 13 + 4 + 2 = 19.
                int index = (firstCol * _rows) + firstRow;

                for (int col = 0; col < columns; col++)
                {
                    for (int row = 0; row < rows; row++)
                    {
                        id = index + (_rows * col) + row;

                        range[row, col] = id < itemCount ? id : -1;
                    }
                }
            }

            return range;
        }

        /// <summary>Is called when colum, row, orientation, or virtualization changes.</summary>
        private void UpdateComputedValues()
        {
            _columns = Columns;
            _rows = Rows;

            // A zero Rows or Columns is derived from the item count. An empty list counts as one
            // item so the grid is never 0 by 0.
            if ((_rows == 0) || (_columns == 0))
            {
                int itemCount = 0;

                var itemsControl = ItemsControl.GetItemsOwner(this);

                itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

                if (itemCount == 0)
                {
                    itemCount = 1;
                }

                if (_rows == 0)
                {
                    if (_columns > 0)
                    {
                        // Ceiling division: 12 items in 5 columns give (12 + 4) / 5 = 3 rows.
                        _rows = (itemCount + (_columns - 1)) / _columns;
                    }
                    else
                    {
                        // Neither dimension set gives a square grid: 10 items give sqrt 3, 9 < 10,
                        // so 4 by 4.
                        _rows = (int)Math.Sqrt(itemCount);
                        if ((_rows * _rows) < itemCount)
                        {
                            ++_rows;
                        }

                        _columns = _rows;
                    }
                }
                else if (_columns == 0)
                {
                    // Ceiling division: 12 items in 5 rows give 3 columns.
                    _columns = (itemCount + (_rows - 1)) / _rows;
                }
            }
        }

        /// <summary>Returns the size of each child.</summary>
        private Size GetChildSize()
        {
            return new Size(ChildWidth, ChildHeight);
        }

        /// <summary>Sets the offset and size of an item in the item collection that is currently visible. 
        /// Will apply the item style when the item is arranged. In addition, if an ItemsPanel is set to VirtualizingTilePanel and the containers are created by
        /// a GroupItem, then when VTP's containers are modified, a "change" event is fired in GroupItem which will in turn call rearrange on the GroupItem's generated content.</summary>
        /// <param name="index">The index for the current item.</param>
        /// <param name="child">The current item.</param>
        /// <param name="finalSize">The available space that the parent can allocate to the child.</param>
        private void ArrangeChild(int index, UIElement child, Size finalSize)
        {
            int r, c;
            //Horizontal is set to start from a new row after filling columns
            //Vertical is set to start from a new column after filling rows
            if (Orientation == Orientation.Horizontal)
            {
                // Horizontal, _columns 5, index 12 gives row 2, column 2. Vertical, _rows 4, index
                // 12 gives row 0, column 3.
                r = index / _columns;
                c = index % _columns;
            }
            else
            {
                r = index % _rows;
                c = index / _rows;
            }

            // Find the left top point of the current child.
            // First check what index the current child has within the current view. 
            // Items per page is equal to 'Columns * Rows'. If the current child has
            // an index 5 and there are 20 items per page, than the item stays on the
            // first page and will have the offset calculated as 5 -> (5/20 = 1/4 a page)
            // If the index is 50 then it will be on page 3 with index 10 (10 / 20 = 1/2 a page)
            // The way to see how many pages down we need to go is to divide the current child index
            // with the items per page (_columns * _rows) and use the Floor value as the page number
            // to offset the child.
            var left = (int)Math.Floor(((double)index) / (_columns * _rows)) * _viewport.Width;

            left += (c * ChildWidth);

            // r % _rows keeps the top within one page of _rows tiles; pages are offset sideways by
            // the left value above.
            var top = (r % _rows) * ChildHeight;

            // Positions are relative to the scrolled viewport. A tile at top 600 with offset 450
            // is arranged at 150.
            left -= _offset.X;
            top -= _offset.Y;

            child.Arrange(new Rect(left, top, ChildWidth, ChildHeight));
        }

        /// <summary>Assigns extent and viewport properly, and ensures proper state for scrolling to occur.</summary>
        /// <param name="availableSize">The size of the client area that VTP will use to arrange its children.</param>
        /// <param name="viewportCanOnlyShrink">If true, the viewport is only reduced to the given size and never enlarged.</param>
        private void UpdateScrollInfo(Size availableSize, bool viewportCanOnlyShrink = false)
        {
            var itemsControl = ItemsControl.GetItemsOwner(this);

            int itemCount = itemsControl.HasItems ? itemsControl.Items.Count : 0;

            var extent = CalculateExtent(availableSize, itemCount);

            if (extent != _extent)
            {
                _extent = extent;

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }

            if (availableSize != _viewport)
            {
                if (viewportCanOnlyShrink)
                {
                    _viewport.Width = Math.Min(_viewport.Width, availableSize.Width);
                    _viewport.Height = Math.Min(_viewport.Height, availableSize.Height);
                }
                else
                {
                    _viewport = availableSize;
                }

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }

            // Pulls the offset back when the content or viewport changes. For example, extent
            // 1000, viewport 400 and offset 700 give 600; a viewport at least as large as the
            // extent gives 0.
            if ((HorizontalOffset + _viewport.Width) >= _extent.Width)
            {
                //auto-move to last column for smoother scrolling.
                _offset.X = Math.Max(_extent.Width - _viewport.Width, 0);

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }

            if ((VerticalOffset + _viewport.Height) >= _extent.Height)
            {
                //auto-move to last row for smoother scrolling.
                _offset.Y = Math.Max(_extent.Height - _viewport.Height, 0);

                if (_owner != null)
                {
                    _owner.InvalidateScrollInfo();
                }
            }
        }

        #endregion

        #region IScrollInfo Implementation

        private ScrollViewer _owner = null;
        private bool _canHScroll = false;
        private bool _canVScroll = false;
        /// <summary>
        /// Distance in device-independent pixels for one line or wheel step.
        /// </summary>
        private int _scrollLength = 25;
        private Point _offset = new Point(0, 0);
        private Size _extent = new Size(0, 0);
        private Size _viewport = new Size(0, 0);
        private int _rows = 0;
        private int _columns = 0;

        /// <summary>Gets a value that indicates whether the content can be scrolled on the horizontal axis.</summary>
        public bool CanHorizontallyScroll { get { return _canHScroll; } set { _canHScroll = value; } }

        /// <summary>Gets a value that indicates whether the content can be scrolled on the vertical axis.</summary>
        public bool CanVerticallyScroll { get { return _canVScroll; } set { _canVScroll = value; } }

        /// <summary>Gets the vertical size of the extent.</summary>
        public double ExtentHeight { get { return _extent.Height; } }

        /// <summary>Gets the horizontal size of the extent.</summary>
        public double ExtentWidth { get { return _extent.Width; } }

        /// <summary>Gets the distance that the content is scrolled on the horizontal axis.</summary>
        public double HorizontalOffset { get { return _offset.X; } }

        /// <summary>Gets or sets the ScrollViewer element that is to manipulated when scrolling within itself as well as its children.</summary>
        public ScrollViewer ScrollOwner { get { return _owner; } set { _owner = value; } }

        /// <summary>Gets the distance that the content is scrolled on the vertical axis.</summary>
        public double VerticalOffset { get { return _offset.Y; } }

        /// <summary>Gets the vertical size of the viewport for this content.</summary>
        public double ViewportHeight { get { return _viewport.Height; } }

        /// <summary>Gets the horizontal size of the viewport for this content.</summary>
        public double ViewportWidth { get { return _viewport.Width; } }

        /// <summary>Forces content to scroll until the coordinate space of a Visual object is visible.</summary>
        /// <param name="visual">A Visual that becomes visible.</param>
        /// <param name="rectangle">A bounding rectangle that identifies the coordinate space to make visible.</param>
        public Rect MakeVisible(Visual visual, Rect rectangle) { return new Rect(); }
        /// <summary>Scrolls up within content by one logical unit.</summary>
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - _scrollLength);
        }

        /// <summary>Scrolls down within content by one logical unit.</summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + _scrollLength);
        }

        /// <summary>Scrolls up within content by one logical unit.</summary>
        public void MouseWheelUp()
        {
            // The wheel scrolls only when exactly one of Rows or Columns is set. With both zero or
            // both set, it does nothing.
            if (Rows == 0 && Columns != 0) //vertical panel or wrap panel
                SetVerticalOffset(VerticalOffset - _scrollLength);
            else if (Rows != 0 && Columns == 0) //horizontal panel
                SetHorizontalOffset(HorizontalOffset - _scrollLength);
        }

        /// <summary>Scrolls down within content by one logical unit.</summary>
        public void MouseWheelDown()
        {
            if (Rows == 0 && Columns != 0)
                SetVerticalOffset(VerticalOffset + _scrollLength);
            else if (Rows != 0 && Columns == 0)
                SetHorizontalOffset(HorizontalOffset + _scrollLength);
        }

        /// <summary>Scrolls left within content by one logical unit.</summary>
        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _scrollLength);
        }

        /// <summary>Scrolls right within content by one logical unit.</summary>
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + _scrollLength);
        }

        /// <summary>Scrolls left within content by one logical unit.</summary>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _scrollLength);
        }

        /// <summary>Scrolls right within content by one logical unit.</summary>
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + _scrollLength);
        }

        /// <summary>Scrolls up within content by one page.</summary>
        public void PageUp()
        {
            // Scroll one page at a time
            SetVerticalOffset(VerticalOffset - _viewport.Height);
        }

        /// <summary>Scrolls down within content by one page.</summary>
        public void PageDown()
        {
            // Scroll one page at a time
            SetVerticalOffset(VerticalOffset + _viewport.Height);
        }

        /// <summary>Scrolls left within content by one page.</summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewport.Width);
        }

        /// <summary>Scrolls right within content by one page.</summary>
        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewport.Width);
        }

        /// <summary>Sets the distance that the content should be scrolled to and invalidates the arrange after.</summary>
        /// <param name="offset">The distance to scroll to.</param>
        public void SetHorizontalOffset(double offset)
        {
            // Clamps to [0, extent - viewport]: extent 1000, viewport 400 and request 700 give
            // 600; a negative request, or content that fits, gives 0.
            if (offset < 0 || _viewport.Width >= _extent.Width)
            {
                offset = 0;
            }
            else
            {
                if ((offset + _viewport.Width) >= _extent.Width)
                {
                    offset = _extent.Width - _viewport.Width;
                }
            }

            _offset.X = offset;

            if (_owner != null)
            {
                _owner.InvalidateScrollInfo();
            }

            // Measure rather than arrange is invalidated, because a new offset changes which items
            // must be realized.
            InvalidateMeasure(); //force arrange/remeasure
        }

        /// <summary>Sets the distance that the content should be scrolled to and invalidates the arrange after.</summary>
        /// <param name="offset">The distance to scroll to.</param>
        public void SetVerticalOffset(double offset)
        {
            if (offset < 0 || _viewport.Height >= _extent.Height)
            {
                offset = 0;
            }
            else
            {
                if ((offset + _viewport.Height) >= _extent.Height)
                {
                    offset = _extent.Height - _viewport.Height;
                }
            }

            _offset.Y = offset;

            if (_owner != null)
            {
                _owner.InvalidateScrollInfo();
            }

            InvalidateMeasure(); //force arrange/remeasure
        }

        #endregion
    }

}
