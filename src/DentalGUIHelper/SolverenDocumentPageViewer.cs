using System.Windows;
using System.Windows.Input;
using DentalGUIHelper.Reporting;
using GalaSoft.MvvmLight.Command;

namespace DentalGUIHelper
{
    /// <summary>
    /// Provides a page viewer that previews the pages of an <see cref="SolverenDocument"/> to be printed.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.Control" />
    [TemplatePart(Name = "PART_ZoomIn", Type = typeof(System.Windows.Controls.Button))]
    [TemplatePart(Name = "PART_ZoomOut", Type = typeof(System.Windows.Controls.Button))]
    [TemplatePart(Name = "PART_ThumbNext", Type = typeof(System.Windows.Controls.Button))]
    [TemplatePart(Name = "PART_ThumbPrevious", Type = typeof(System.Windows.Controls.Button))]
    public class SolverenDocumentPageViewer : System.Windows.Controls.Control
    {
        /// <summary>
        /// These names must match the TemplatePart attributes on the class.
        /// </summary>
        public const string PART_ZoomIn = "PART_ZoomIn";
        public const string PART_ZoomOut = "PART_ZoomOut";
        public const string PART_ThumbNext = "PART_ThumbNext";
        public const string PART_ThumbPrevious = "PART_ThumbPrevious";

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the Document property.
        /// </summary>
        public static System.Windows.DependencyProperty DocumentProperty =
            System.Windows.DependencyProperty.Register("Document", typeof(SolverenDocument), typeof(SolverenDocumentPageViewer),
              new System.Windows.PropertyMetadata(DocumentChanged));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the read-only page count property.
        /// </summary>
        protected static readonly System.Windows.DependencyPropertyKey PageCountPropertyKey =
           System.Windows.DependencyProperty.RegisterReadOnly("PageCount", typeof(int),
               typeof(SolverenDocumentPageViewer), new System.Windows.FrameworkPropertyMetadata(0));

        /// <summary>
        /// Public identifier for binding and reading. Writes need PageCountPropertyKey, which only
        /// this class and subclasses can reach.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PageCountProperty = PageCountPropertyKey.DependencyProperty;

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the zoom property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ZoomProperty =
            System.Windows.DependencyProperty.Register("Zoom", typeof(double), typeof(SolverenDocumentPageViewer),
                new System.Windows.FrameworkPropertyMetadata(1.0, null, CoerceZoom));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the max zoom property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxZoomProperty =
            System.Windows.DependencyProperty.Register("MaxZoom", typeof(double), typeof(SolverenDocumentPageViewer),
              new System.Windows.FrameworkPropertyMetadata(3.0));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the min zoom property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MinZoomProperty =
            System.Windows.DependencyProperty.Register("MinZoom", typeof(double), typeof(SolverenDocumentPageViewer),
              new System.Windows.FrameworkPropertyMetadata(.4));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the zoom increment property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ZoomIncrementProperty =
          System.Windows.DependencyProperty.Register("ZoomIncrement", typeof(double), typeof(SolverenDocumentPageViewer),
              new System.Windows.FrameworkPropertyMetadata(.1));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the master page number property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty MasterPageNumberProperty =
            System.Windows.DependencyProperty.Register("MasterPageNumber", typeof(int), typeof(SolverenDocumentPageViewer),
      new System.Windows.FrameworkPropertyMetadata(0, null,
              new System.Windows.CoerceValueCallback(CoerceMasterPageNumber)));

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the read-only zoom command property.
        /// </summary>
        protected static readonly System.Windows.DependencyPropertyKey ZoomCommandPropertyKey =
            System.Windows.DependencyProperty.RegisterReadOnly("ZoomCommand", typeof(ICommand),
                typeof(SolverenDocumentPageViewer), new System.Windows.PropertyMetadata(null));

        public static readonly System.Windows.DependencyProperty ZoomCommandProperty = ZoomCommandPropertyKey.DependencyProperty;

        /// <summary>
        /// The <see cref="DependencyProperty"/> for the read-only switch page command property.
        /// </summary>
        protected static readonly System.Windows.DependencyPropertyKey SwitchPageCommandPropertyKey =
            System.Windows.DependencyProperty.RegisterReadOnly("SwitchPageCommand", typeof(ICommand),
              typeof(SolverenDocumentPageViewer), new System.Windows.PropertyMetadata(null));

        public static readonly System.Windows.DependencyProperty SwitchPageCommandProperty = SwitchPageCommandPropertyKey.DependencyProperty;

        /// <summary>
        /// Without this override, the control keeps the default style key inherited from Control.
        /// Its theme style keyed by this type, which carries the template with the PART_ buttons,
        /// would then not be applied.
        /// </summary>
        static SolverenDocumentPageViewer()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SolverenDocumentPageViewer),
                new System.Windows.FrameworkPropertyMetadata(typeof(SolverenDocumentPageViewer)));
        }

        /// <summary>
        /// Gets or sets the document.
        /// </summary>
        public SolverenDocument Document
        {
            get { return (SolverenDocument)GetValue(DocumentProperty); }

            set { SetValue(DocumentProperty, value); }
        }

        /// <summary>
        /// Gets the number of pages loaded in the Document.
        /// </summary>
        public int PageCount => (int)GetValue(PageCountProperty);

        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }

            set { SetValue(ZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum zoom allowed.
        /// </summary>
        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }

            set { SetValue(MaxZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum zoom allowed.
        /// </summary>
        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }

            set { SetValue(MinZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets the zoom change per click of the Zoom In or Out button.
        /// </summary>
        public double ZoomIncrement
        {
            get { return (double)GetValue(ZoomIncrementProperty); }

            set { SetValue(ZoomIncrementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the currently displayed page number.
        /// </summary>
        public virtual int MasterPageNumber
        {
            get { return (int)GetValue(MasterPageNumberProperty); }

            set { SetValue(MasterPageNumberProperty, value); }
        }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for the Zoom buttons.
        /// This is a read-only(PropertyKey) property.
        /// </summary>
        public ICommand ZoomCommand => (ICommand)GetValue(ZoomCommandProperty);

        /// <summary>
        /// Gets the <see cref="ICommand"/> for the paging buttons.
        /// This is a read-only(PropertyKey) property.
        /// </summary>
        public ICommand SwitchPageCommand => (ICommand)GetValue(SwitchPageCommandProperty);

        /// <summary>
        /// Initializes a new instance of the <see cref="SolverenDocumentPageViewer"/> class.
        /// </summary>
        public SolverenDocumentPageViewer()
        {
            // Commands are created once per instance and exposed only through read-only
            // properties, so a template can bind to them but not replace them. ZoomCommand has no
            // CanExecute; the zoom limits come from CoerceZoom instead.
            SetValue(SwitchPageCommandPropertyKey,
                    new RelayCommand<ThumbDirection>(DoThumb, CanDoThumb));

            SetValue(ZoomCommandPropertyKey, new RelayCommand<ZoomDirection>(DoZoom));
        }

        /// <summary>
        /// Moves Zoom one step on the grid MinZoom + k * ZoomIncrement. With MinZoom 0.4 and
        /// ZoomIncrement 0.1, Zoom 1.0 gives s = 6, an exact step, so In yields 1.1 and Out yields
        /// 0.9. An off-grid Zoom of 1.05 gives s = 6.5: In rounds up to 7 and yields 1.1, while Out
        /// truncates to 6 and yields 1.0.
        /// </summary>
        private void DoZoom(ZoomDirection direction)
        {
            int ZoomFlag = 0;

            if (direction == ZoomDirection.ZoomIn)
                ZoomFlag = 1;
            else
                ZoomFlag = -1;

            (decimal z, decimal n, decimal increament) = (System.Convert.ToDecimal(Zoom), System.Convert.ToDecimal(MinZoom), System.Convert.ToDecimal(ZoomIncrement));
            // Decimal is used because 0.1 and 0.4 have no exact double form. Convert.ToDecimal
            // keeps 15 significant digits, so a drifted 0.30000000000000004 maps to 0.3 and counts
            // as on the grid. A ZoomIncrement of 0 throws DivideByZeroException here.
            decimal s = (z - n) / increament;
            int r = (int)s;
            double Zoomed = Zoom;
            // s differs from r only off the grid. The snap then lands on the neighbouring grid
            // value in the direction of travel, never a full step beyond it.
            if (s != r)
                Zoomed = System.Convert.ToDouble((ZoomFlag < 0 ? System.Math.Truncate(s) : System.Math.Ceiling(s)) * increament + n);
            else
            {
                Zoomed = Zoom + ZoomFlag * ZoomIncrement;
            }
            // The assignment passes through CoerceZoom, so a step past either limit stops at the
            // limit. With the defaults, 3.0 + 0.1 stays 3.0.
            Zoom = Zoomed;
        }

        private void DoThumb(ThumbDirection direction)
        {
            int i = 0;
            if (direction == ThumbDirection.Forward)
                i = 1;
            else
            {
                i = -1;
            }

            // No bounds check here: CoerceMasterPageNumber clamps the result, and CanDoThumb
            // disables the commands at either end.
            int n = MasterPageNumber + i;

            MasterPageNumber = n;
            UpdateReadOnlyProperties(false, true);
        }

        /// <summary>
        /// Next needs a page after the current one; Previous needs a current page above 0. With
        /// PageCount 0, both return false whether MasterPageNumber is 0 or -1.
        /// </summary>
        private bool CanDoThumb(ThumbDirection direction)
        {
            if (direction == ThumbDirection.Forward)
            {
                return MasterPageNumber + 1 < PageCount;
            }
            else
            {
                return MasterPageNumber > 0;
            }
        }

        private void DocumentChanged()
        {
            OnDocumentChanged();
        }

        /// <summary>
        /// Method that is called when the <see cref="Document"/> property is changed.
        /// </summary>
        protected virtual void OnDocumentChanged()
        {
            // Both flags are true because a new document can change the page count and the valid
            // page range.
            CoerceValue(MasterPageNumberProperty);
            UpdateReadOnlyProperties(true, true);
        }

        private void UpdateReadOnlyProperties(bool pageCountChanged, bool masterPageChanged)
        {
            if (pageCountChanged)
            {
                // PageCount is copied from Document only here, so it holds the count at the time
                // Document was assigned. A null Document gives 0.
                SetValue(PageCountPropertyKey, Document != null ? Document.PageCount : 0);
            }

            bool requery = false;
            if (pageCountChanged || masterPageChanged)
            {
                requery = true;
            }

            if (requery)
            {
                // CanDoThumb depends on PageCount and MasterPageNumber. MvvmLight's RelayCommand
                // is not hooked to WPF's CommandManager, so it raises CanExecuteChanged itself;
                // without it, the paging buttons could keep a stale enabled state.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                ((RelayCommand<ThumbDirection>)SwitchPageCommand).RaiseCanExecuteChanged();
            }
        }

        static void DocumentChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((SolverenDocumentPageViewer)d).DocumentChanged();
        }

        /// <summary>
        /// Clamps to MinZoom..MaxZoom. With the defaults, 3.5 becomes 3.0 and 0.2 becomes 0.4. NaN
        /// fails both comparisons and is returned unchanged.
        /// </summary>
        static object CoerceZoom(System.Windows.DependencyObject d, object value)
        {
            double zoom = (double)value;
            double max = ((SolverenDocumentPageViewer)d).MaxZoom;
            if (max < zoom)
            {
                return max;
            }

            double min = ((SolverenDocumentPageViewer)d).MinZoom;
            if (min > zoom)
            {
                return min;
            }

            return value;
        }

        static bool ZoomValidateValue(object o)
        {
            double zoomValue = (double)o;
            return !(double.IsNaN(zoomValue) || double.IsInfinity(zoomValue) || (zoomValue <= 0.0));
        }

        static object CoerceMaxZoom(System.Windows.DependencyObject d, object value)
        {
            double min = ((SolverenDocumentPageViewer)d).MinZoom;
            if (((double)value) < min)
            {
                return min;
            }

            return value;
        }

        /// <summary>
        /// Returns -1 as the no-page value when there is no Document or it has no pages; otherwise
        /// clamps into 0..pageCount - 1. With 5 pages, 7 becomes 4 and -3 becomes 0. This reads
        /// Document.PageCount directly rather than the PageCount property.
        /// </summary>
        static object CoerceMasterPageNumber(System.Windows.DependencyObject d, object baseValue)
        {
            SolverenDocumentPageViewer viewer = d as SolverenDocumentPageViewer;
            if (viewer == null)
            {
                return baseValue;
            }

            if (viewer.Document == null)
            {
                return -1;
            }
            int pageCount = viewer.Document.PageCount;

            if (pageCount == 0)
            {
                return -1;
            }

            int ret = (int)baseValue;

            // Values 1..pageCount - 1 pass through unchanged; 0 takes the clamp below and stays 0.
            if ((ret > 0) && ret < pageCount)
            {
                return ret;
            }

            return System.Math.Max(0, System.Math.Min(pageCount - 1, ret));
        }
    }
}
