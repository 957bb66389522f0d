using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    /// <summary>
    /// A UniformGrid that sets its own Rows or Columns during measure from how many copies of its
    /// largest child fit the available space.
    /// </summary>
    public class AutoUniformGrid : UniformGrid
    {


        /// <summary>
        /// Columns derives the column count from the available width; Rows derives the row count
        /// from the available height.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Horizontal
            /// </summary>
            Columns,
            /// <summary>
            /// Vertical
            /// </summary>
            Rows,
        }



        public static readonly DependencyProperty ScaleItemsDownProperty = DependencyProperty.Register(
            nameof(ScaleItemsDown), typeof(bool), typeof(AutoUniformGrid), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure)
        );

        /// <summary>
        /// //How this grid scales down its cell (elements) size when there is not enough space to show them, 
        /// while keeping a stright line in a row or column based on <see cref="SingleLineAlignment"/>. 
        /// True will scale down the cells; False will collapse all elements that are clipping.
        /// </summary>
        public bool ScaleItemsDown
        {
            get { return (bool)GetValue(ScaleItemsDownProperty); }
            set { SetValue(ScaleItemsDownProperty, value); }
        }

        public static readonly DependencyProperty OrderItemsInOppositeArrangementProperty = DependencyProperty.Register(
            nameof(OrderItemsInOppositeArrangement), typeof(bool), typeof(AutoUniformGrid), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure)
        );

        /// <summary>
        /// Flips how this grid arrange elements.
        /// Eg: Starts from Row and arrange elements horizontally will Start from Column which arrange elements vertically.
        /// Eg: Start from Column and arrange vertically, it will Start from Row arrange elements horizontally, then downwards.
        /// </summary>
        public bool OrderItemsInOppositeArrangement
        {
            get { return (bool)GetValue(OrderItemsInOppositeArrangementProperty); }
            set { SetValue(OrderItemsInOppositeArrangementProperty, value); }
        }


        /// <summary>
        /// Only ArrangeOverride reads Orientation, so it invalidates arrangement rather than
        /// measurement.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(System.Windows.Controls.Orientation), typeof(AutoUniformGrid), 
            new FrameworkPropertyMetadata(System.Windows.Controls.Orientation.Horizontal, 
            FrameworkPropertyMetadataOptions.AffectsArrange)
        );

        /// <summary>
        /// How this grid order its elements
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        public static readonly DependencyProperty ArrangementModeProperty = DependencyProperty.Register(
            nameof(ArrangementMode), typeof(Mode), typeof(AutoUniformGrid), new FrameworkPropertyMetadata(Mode.Columns, FrameworkPropertyMetadataOptions.AffectsMeasure)
        );

        /// <summary>
        /// How this grid decide the size of its elements
        /// </summary>
        public Mode ArrangementMode
        {
            get { return (Mode)GetValue(ArrangementModeProperty); }
            set { SetValue(ArrangementModeProperty, value); }
        }


        public enum SingleLineAlignmentMode
        {
            /// <summary>
            /// If all elements can not be arranged in single line without scaling, all elements will stretch vertically or horizontally based on arrangement mode.
            /// In addition, if there is extra space, empty lines will be added at the end.
            /// </summary>
            StretchWithEmptyLines,
            /// <summary>
            /// If all elements can not be arranged in single line without scaling, all elements will stretch vertically or horizontally based on arrangement mode.
            /// In order to save space for other content in further position, no extra space or empty line will be added.
            /// </summary>
            StretchWithoutEmptyLines,
            /// <summary>
            /// Top or Left depends on <see cref="ArrangementMode"/>
            /// </summary>
            TopOrLeft,
            Center,
            /// <summary>
            /// Bottom or Right depends on <see cref="ArrangementMode"/>
            /// </summary>
            BottomOrRight,
        }



        public static readonly DependencyProperty SingleLineAlignmentProperty = DependencyProperty.Register(
            nameof(SingleLineAlignment), typeof(SingleLineAlignmentMode), typeof(AutoUniformGrid), new FrameworkPropertyMetadata(SingleLineAlignmentMode.StretchWithEmptyLines, FrameworkPropertyMetadataOptions.AffectsMeasure)
        );

        /// <summary>
        /// How this grid align all elements when there are too many to try arrange them in one single line.
        /// This AutoGrid will try to scale its elemetns down or collapse its elements to make all elements arrange in a single line.
        /// </summary>
        public SingleLineAlignmentMode SingleLineAlignment
        {
            get { return (SingleLineAlignmentMode)GetValue(SingleLineAlignmentProperty); }
            set { SetValue(SingleLineAlignmentProperty, value); }
        }

        /// <summary>
        /// Lookups use the indexer, so every SingleLineAlignmentMode value needs an entry here and
        /// in the vertical table.
        /// </summary>
        private static readonly Dictionary<SingleLineAlignmentMode, HorizontalAlignment> horizontalAlignmentMapping = new Dictionary<SingleLineAlignmentMode, HorizontalAlignment>()
        {
            { SingleLineAlignmentMode.StretchWithEmptyLines, HorizontalAlignment.Stretch },
            { SingleLineAlignmentMode.StretchWithoutEmptyLines, HorizontalAlignment.Stretch },
            { SingleLineAlignmentMode.TopOrLeft, HorizontalAlignment.Left },
            { SingleLineAlignmentMode.Center, HorizontalAlignment.Center },
            { SingleLineAlignmentMode.BottomOrRight, HorizontalAlignment.Right },
        };

        private static readonly Dictionary<SingleLineAlignmentMode, VerticalAlignment> verticalAlignmentMapping = new Dictionary<SingleLineAlignmentMode, VerticalAlignment>()
        {
            { SingleLineAlignmentMode.StretchWithEmptyLines, VerticalAlignment.Stretch },
            { SingleLineAlignmentMode.StretchWithoutEmptyLines, VerticalAlignment.Stretch },
            { SingleLineAlignmentMode.TopOrLeft, VerticalAlignment.Top },
            { SingleLineAlignmentMode.Center, VerticalAlignment.Center },
            { SingleLineAlignmentMode.BottomOrRight, VerticalAlignment.Bottom },
        };


        /// <summary>
        /// Probes each child against the full constraint to find the largest child size, then picks
        /// the line count before UniformGrid measures.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size largestChildSize = new Size();
            int visibleChildrenCount = 0;
            foreach (UIElement child in Children.Cast<UIElement>())
            {
                child.Measure(constraint);
                largestChildSize = new Size(Math.Max(largestChildSize.Width, child.DesiredSize.Width), Math.Max(largestChildSize.Height, child.DesiredSize.Height));
                // A collapsed child reports a zero desired size; a child with either dimension
                // zero is treated as hidden and left out of the line count.
                if (child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0)
                {
                    visibleChildrenCount++;
                }

                // Marks the child to be measured again, since base.MeasureOverride measures it
                // against the uniform cell size rather than the whole constraint.
                child.InvalidateMeasure();
            }

            // figure out how many rows or columns we need
            int desiredLineCount = 0;
            // Lines that fit are the available extent divided by the widest (or tallest) child,
            // floored; ScaleItemsDown adds one so the cells shrink instead. Example: width 350 and
            // widest child 100 give 3, or 4 columns of 87.5 each. An unbounded extent puts every
            // visible child in one line; a zero cell size leaves 0, which UniformGrid computes
            // itself from the child count.
            if (ArrangementMode == Mode.Columns && largestChildSize.Width != 0)
                desiredLineCount = double.IsInfinity(constraint.Width) ? visibleChildrenCount : (int)(constraint.Width / largestChildSize.Width) + (ScaleItemsDown ? 1 : 0);
            else if (ArrangementMode == Mode.Rows && largestChildSize.Height != 0)
                desiredLineCount = double.IsInfinity(constraint.Height) ? visibleChildrenCount : (int)(constraint.Height / largestChildSize.Height) + (ScaleItemsDown ? 1 : 0);
            desiredLineCount = SetAlignment(desiredLineCount, visibleChildrenCount);
            if (ArrangementMode == Mode.Columns)
            {
                if (OrderItemsInOppositeArrangement)
                {
                    // Opposite order fixes the number of cross lines instead: 7 visible children
                    // with 3 fitting lines give 3 rows, and UniformGrid derives the columns from
                    // the child count.
                    Rows = (desiredLineCount > 0) ? (int)Math.Ceiling((float)visibleChildrenCount / desiredLineCount) : 0;
                }
                else
                {
                    Columns = desiredLineCount;
                }
            }
            else if (OrderItemsInOppositeArrangement)
            {
                Columns = (desiredLineCount > 0) ? (int)Math.Ceiling((float)visibleChildrenCount / desiredLineCount) : 0;
            }
            else
            {
                Rows = desiredLineCount;
            }

            // The base pass sizes the cells from the Rows or Columns just set, so those must be
            // assigned before it runs.
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Horizontal order without the opposite flag is left to UniformGrid's own row-by-row
            // placement.
            if (Orientation == System.Windows.Controls.Orientation.Vertical || (Orientation == System.Windows.Controls.Orientation.Horizontal && OrderItemsInOppositeArrangement))
            {
                // When reversed, the inner index walks down a column and the outer index steps
                // across columns, so children fill column by column; otherwise row by row.
                bool isReversedArrangement = ArrangementMode == Mode.Rows || (ArrangementMode == Mode.Columns && OrderItemsInOppositeArrangement);
                int cellSlotCount = isReversedArrangement ? Rows : Columns;
                // With zero slots the inner loop never advances childIndex, so the while loop
                // below would never end; the base UniformGrid arrangement is used instead.
                if (cellSlotCount <= 0)
                    return base.ArrangeOverride(finalSize);

                Size cellSize = new Size();
                foreach (UIElement child in Children.Cast<UIElement>())
                {
                    // Cells take the largest desired size from the last measure pass, not
                    // finalSize divided by the line count.
                    cellSize = new Size(Math.Max(cellSize.Width, child.DesiredSize.Width), Math.Max(cellSize.Height, child.DesiredSize.Height));
                }


                int childIndex = 0;
                int outer = 0;
                while (childIndex < Children.Count)  // iterate until all children are placed
                {
                    for (int inner = 0; inner < cellSlotCount; inner++)
                    {
                        UIElement child = Children[childIndex];
                        // Hidden children are not arranged but still consume their slot, leaving a
                        // gap at that position.
                        if (child.DesiredSize.Width > 0 && child.DesiredSize.Height > 0)
                        {
                            // place each child in correct grid-slot (rectangle)
                            int column = isReversedArrangement ? outer : inner;
                            int row = isReversedArrangement ? inner : outer;
                            Rect r = new Rect(new Point(column * cellSize.Width, row * cellSize.Height), cellSize);
                            child.Arrange(r);
                        }
                        childIndex++;
                        // Stops before indexing past the last child when the final line is only
                        // partly filled.
                        if (childIndex >= Children.Count)  // no more children - leave the sub-loop
                            break;
                    }
                    outer++;
                }
                return finalSize;
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// change alignment to align a single line
        /// </summary>
        /// <param name="visibleChildrenCount">number of visible children (not collapsed)</param>
        private int SetAlignment(int desiredLineCount, int visibleChildrenCount)
        {
            // More lines fit than there are visible children, so all of them fit on a single line.
            if (desiredLineCount > visibleChildrenCount)
            {// try to display all children in one row/column
             // IMPORTANT: when this property is used, the proerty <see cref="ScaleItemsDown"/> is neclected, cause the resulting grid scales all children down anyway to fit the available space.
                if (SingleLineAlignment != SingleLineAlignmentMode.StretchWithEmptyLines)
                { //let the child lines fill the available size (as long, as it does not scale down to much (children are collapsed then))
                    desiredLineCount = visibleChildrenCount;
                }

                // Sets the panel's own alignment, replacing any value given from outside; it is
                // only written here and keeps its last value once the visible children outnumber
                // the fitting lines again.
                if (ArrangementMode == Mode.Columns)
                {
                    HorizontalAlignment = horizontalAlignmentMapping[SingleLineAlignment];
                }
                else
                {
                    VerticalAlignment = verticalAlignmentMapping[SingleLineAlignment];
                }
            }
            return desiredLineCount;
        }
    }
}
