/*
 * Builds, entirely in code, a control template that draws the control's Background as a solid area
 * framed by a fading edge. A 3x3 grid has a star-sized center cell filled with Background, and its
 * outer rows and columns are sized from NeighborOverlayFrameThickness. Each of the eight outer
 * cells gets a linear gradient between two gradient stops. Both stop colors are bound to
 * Background through one converter chain: parameter 1.0 for the stop at offset 0, and 0 for the
 * stop at offset 1. Every gradient starts at the edge or corner touching the center cell and ends
 * at the cell's outer edge or corner, so the fade runs outward on all sides.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;

using DentalConfig.Converters;

namespace DentalGUIHelper
{
    public class StickyScrollNeighborOverlayControl :
        Control
    {
        /// <summary>
        /// Width of the outer rows and columns of the template grid, in device-independent units;
        /// defaults to 4.
        /// </summary>
        static public readonly DependencyProperty NeighborOverlayFrameThicknessProperty =
            DependencyProperty.Register(nameof(NeighborOverlayFrameThickness), typeof(double), typeof(StickyScrollNeighborOverlayControl), new PropertyMetadata(4d));

        public double NeighborOverlayFrameThickness
        {
            get => (double)GetValue(NeighborOverlayFrameThicknessProperty);
            set => SetValue(NeighborOverlayFrameThicknessProperty, value);
        }

        public StickyScrollNeighborOverlayControl()
        {
            // One converter chain instance serves both stop bindings below; they differ only in
            // the ConverterParameter handed to it.
            var brushToOpacityBrush = new SequentialValueConverter
            {
                new BrushToTransmittantBrushConverter(),
                new BrushToColorConverter
                {
                    ApplyOpacityToAlpha = true
                }
            };

            // Parameter 1.0 feeds the stop at offset 0, which lies at each gradient's start point
            // beside the center cell.
            var brushToOpacity1BrushBinding =
                new Binding
                {
                    Path = new PropertyPath(BackgroundProperty),
                    Source = this,
                    Converter = brushToOpacityBrush,
                    ConverterParameter = 1.0
                };

            // Transparent is only the initial color; the binding set right after replaces it with
            // the converted Background.
            var opaqueStopStyle =
                new GradientStop
                {
                    Color = Colors.Transparent,
                    Offset = 0
                };

            BindingOperations.SetBinding(opaqueStopStyle, GradientStop.ColorProperty, brushToOpacity1BrushBinding);

            // Parameter 0 feeds the stop at offset 1, which lies at the outer end of each
            // gradient.
            var brushToOpacity0BrushBinding =
                new Binding
                {
                    Path = new PropertyPath(BackgroundProperty),
                    Source = this,
                    Converter = brushToOpacityBrush,
                    ConverterParameter = 0d
                };

            var transparentStopStyle =
                new GradientStop
                {
                    Color = Colors.Transparent,
                    Offset = 1
                };

            BindingOperations.SetBinding(transparentStopStyle, GradientStop.ColorProperty, brushToOpacity0BrushBinding);

            var gridFactory =
                new FrameworkElementFactory(typeof(Grid));

            var column0 =
                new FrameworkElementFactory(typeof(ColumnDefinition));

            // Binding to this control keeps the frame live: changing NeighborOverlayFrameThickness
            // resizes the left column. The same binding is repeated for the right column and the
            // top and bottom rows.
            column0.SetBinding(ColumnDefinition.WidthProperty,
                new Binding
                {
                    Path = new PropertyPath(NeighborOverlayFrameThicknessProperty),
                    Source = this,
                    Converter = new GridLengthValueConverter()
                });

            var column1 =
                new FrameworkElementFactory(typeof(ColumnDefinition));
            // The center column takes all space left after the two frame columns; e.g. 100 wide
            // with thickness 4 gives 4, 92, 4.
            column1.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));

            var column2 =
                new FrameworkElementFactory(typeof(ColumnDefinition));

            column2.SetBinding(ColumnDefinition.WidthProperty,
                new Binding
                {
                    Path = new PropertyPath(NeighborOverlayFrameThicknessProperty),
                    Source = this,
                    Converter = new GridLengthValueConverter()
                });

            var row0 =
                new FrameworkElementFactory(typeof(RowDefinition));

            row0.SetBinding(RowDefinition.HeightProperty,
                new Binding
                {
                    Path = new PropertyPath(NeighborOverlayFrameThicknessProperty),
                    Source = this,
                    Converter = new GridLengthValueConverter()
                });

            var row1 =
                new FrameworkElementFactory(typeof(RowDefinition));
            row1.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Star));

            var row2 =
                new FrameworkElementFactory(typeof(RowDefinition));

            row2.SetBinding(RowDefinition.HeightProperty,
                new Binding
                {
                    Path = new PropertyPath(NeighborOverlayFrameThicknessProperty),
                    Source = this,
                    Converter = new GridLengthValueConverter()
                });

            gridFactory.AppendChild(column0);
            gridFactory.AppendChild(column1);
            gridFactory.AppendChild(column2);
            gridFactory.AppendChild(row0);
            gridFactory.AppendChild(row1);
            gridFactory.AppendChild(row2);

            var centerContentFactory =
                new FrameworkElementFactory(typeof(Grid));
            // The center cell paints Background itself, so the inner area matches the color the
            // gradients start from.
            centerContentFactory.SetBinding(Grid.BackgroundProperty,
                new Binding
                {
                    Path = new PropertyPath(BackgroundProperty),
                    Source = this
                });
            centerContentFactory.SetValue(Grid.ColumnProperty, 1);
            centerContentFactory.SetValue(Grid.RowProperty, 1);
            gridFactory.AppendChild(centerContentFactory);

            // Top row, left to right: corner (0,0) runs from its bottom-right toward its top-left,
            // the middle cell runs from bottom to top, and corner (2,0) runs from bottom-left to
            // top-right.
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(1, 1), new Point(0, 0), 0, 0));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(0, 1), new Point(0, 0), 1, 0));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(0, 1), new Point(1, 0), 2, 0));

            // Remaining cells, clockwise: middle-right runs left to right, corner (2,2) top-left
            // to bottom-right, bottom-middle top to bottom, corner (0,2) top-right to bottom-left,
            // and middle-left right to left.
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(0, 0), new Point(1, 0), 2, 1));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(0, 0), new Point(1, 1), 2, 2));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(0, 0), new Point(0, 1), 1, 2));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(1, 0), new Point(0, 1), 0, 2));
            gridFactory.AppendChild(GetGridElementFactory(transparentStopStyle, opaqueStopStyle, new Point(1, 0), new Point(0, 0), 0, 1));

            var controlTemplate =
                new ControlTemplate(typeof(StickyScrollNeighborOverlayControl))
                {
                    VisualTree = gridFactory
                };

            // Assigned as a local value in the constructor, which by dependency property
            // precedence outranks a Template supplied by a style setter.
            Template = controlTemplate;
        }

        /// <summary>
        /// Creates one frame cell: a Grid at the given column and row whose Background is a linear
        /// gradient from startPoint to endPoint, in the cell's relative 0..1 coordinates, built
        /// from the two given stops.
        /// </summary>
        private FrameworkElementFactory GetGridElementFactory(
            GradientStop gradientStopTransparent,
            GradientStop gradientStopOpaque,
            Point startPoint,
            Point endPoint,
            int gridColumn,
            int gridRow)
        {
            var factory =
                new FrameworkElementFactory(typeof(Grid));

            // Both stops go into each cell's collection; their Offset values, not their order
            // here, decide which color lies at startPoint.
            factory.SetValue(BackgroundProperty,
                new LinearGradientBrush(
                    new GradientStopCollection
                    {
                        gradientStopTransparent,
                        gradientStopOpaque
                    },
                    startPoint,
                    endPoint));

            factory.SetValue(Grid.ColumnProperty, gridColumn);

            factory.SetValue(Grid.RowProperty, gridRow);

            return factory;
        }
    }
}
