/*
 * A WPF user control that lets the user pick filter groups, plus static helpers that show it in a
 * resizable modal tool window and return the picks. The parameterized constructor builds a
 * FilterInfoModel from the groups, base directory, project id and optional-selection flag, and the
 * control binds to itself. The continue and cancel handlers set the host window's DialogResult,
 * which ShowAsResizableDialog reads after ShowDialog returns to hand back either the selected
 * files or null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalConfig.FileFilters;
using DentalGUIHelper;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaktionslogik für FilterGroupSelectionControl.xaml
    /// </summary>
    public partial class FilterGroupSelectionControl
        : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Read live from the model on each access, so it reflects the selection at the moment the
        /// dialog closed.
        /// </summary>
        public IEnumerable<string> SelectedFilterGroups
        {
            get
            {
                return FilterGroups.SelectedFiles;
            }
        }

        FilterInfoModel _filterInfoModel;
        public FilterInfoModel FilterGroups
        {
            get => _filterInfoModel;
            set
            {
                // The change notification lets XAML bindings, whose source is this control, pick
                // up a model assigned after construction.
                _filterInfoModel = value;
                OnPropertyChanged(nameof(FilterGroups));
            }
        }

        public FilterGroupSelectionControl()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this control's own properties, such as
            // FilterGroups.
            DataContext = this;

            // Called after InitializeComponent so the visual tree built from the XAML already
            // exists when it is walked.
            DentalConfig.VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// The chained this() runs first, so the model is assigned after DataContext is set and its
        /// setter refreshes the bindings.
        /// </summary>
        public FilterGroupSelectionControl(IEnumerable<FilterGroup> fileFilterProvider, string baseDir, string projectId, bool isSelectOptional) : this()
        {
            FilterGroups = FilterInfoModel.Create(fileFilterProvider, baseDir, projectId, isSelectOptional );
        }

        public static IEnumerable<string> ShowAsResizableDialog(string title, IEnumerable<FilterGroup> filterGroups, string baseDir, string projectId)
        {
            // These overloads forward with selectionOptional defaulting to false and owner
            // defaulting to null.
            return ShowAsResizableDialog(title, filterGroups, baseDir, projectId, false, null);
        }
        public static IEnumerable<string> ShowAsResizableDialog(string title, IEnumerable<FilterGroup> filterGroups, string baseDir, string projectId, bool selectionOptional)
        {
            return ShowAsResizableDialog(title, filterGroups, baseDir, projectId, selectionOptional, null);
        }

        public static IEnumerable<string> ShowAsResizableDialog(string title, IEnumerable<FilterGroup> filterGroups, string baseDir, string projectId, Window owner)
        {
            return ShowAsResizableDialog(title, filterGroups, baseDir, projectId, false, owner);
        }
        public static IEnumerable<string> ShowAsResizableDialog(string title, IEnumerable<FilterGroup> filterGroups, string baseDir, string projectId, bool selectionOptional, Window owner)
        {
            var selectionControl = new FilterGroupSelectionControl(filterGroups, baseDir, projectId, selectionOptional);

            var w = new DentalToolWindowBase(owner, selectionControl, title)
            {
                ResizeMode = ResizeMode.CanResizeWithGrip,
                MinWidth = 400d,
                Width = 400d,
                MinHeight = 400d,
                Height = 500d,
            };

            // Blocks until the window closes; a null result (closed without a button) counts as
            // false below.
            bool? isOkd = w.ShowDialog();

            if (isOkd.GetValueOrDefault())
            {
                return selectionControl.SelectedFilterGroups;
            }
            else
            {
                return null;
            }
        }

        private void bContinue_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            // Without a hosting window, the click does nothing.
            if (w is null)
            {
                return;
            }

            // This result is what ShowAsResizableDialog checks to decide between returning the
            // selection and returning null.
            w.DialogResult = true;
            w.Close();
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w is null)
            {
                return;
            }

            w.DialogResult = false;
            w.Close();
        }

        #region INotifyPropertyChanged

        // INotifyPropertyChanged interface implementieren
        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
