/*
 * Turns the standard options message box window into a compact, draggable one. Each constructor
 * lets the base window build its content and then calls UpdateGuiStyle, which wraps the existing
 * main border in a group box capped at 600 units wide, sizes the window to its content height and
 * hides the top and bottom rows. Because IsMoveable is true, the window starts invisible; once its
 * content has rendered it fits its scroll area to the screen and becomes visible, and the same
 * fitting repeats on DPI changes. A left mouse press that reaches the window starts a drag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsMoveableWindow<T> : MultiMessageBoxWithOptionsWindow<T>
    {
        /// <summary>
        /// Calls the base constructor with no title, no icon keyword and no checkbox texts.
        /// </summary>
        public MultiMessageBoxWithOptionsMoveableWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings)
            : base(null, description, selectionKeywords, optionSettings, null)
        {
            UpdateGuiStyle();
        }

        public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings)
            : base(title, description, iconKeyword, selectionKeywords, optionSettings, null)
        {
            UpdateGuiStyle();
        }

        /// <summary>
        /// Converts the icon enum to a keyword and chains to the keyword constructor, so
        /// UpdateGuiStyle runs once, through that constructor.
        /// </summary>
        public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon)
            : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selectionKeywords, optionSettings)
        {
        }

        public MultiMessageBoxWithOptionsMoveableWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon)
            : this(null, description, selectionKeywords, optionSettings, icon)
        {
        }

        public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null)
            : base(title, description, iconKeyword, selectionKeywords, optionSettings, boolCheckboxes)
        {
            UpdateGuiStyle();
        }

        public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null)
            : base(title, description, iconKeyword, selectionKeywords, optionSettings, boolCheckboxes)
        {
            UpdateGuiStyle();
        }

        /// <summary>
        /// Runs in the constructor body, after the base constructor, and rearranges mainBorder,
        /// ContentGrid, ContentScroller and the title and icon parts it finds there.
        /// </summary>
        private void UpdateGuiStyle()
        {
            // Removing before adding keeps a single handler if this method runs more than once.
            Loaded -= MultiMessageBoxMoveableWindow_Loaded;
            Loaded += MultiMessageBoxMoveableWindow_Loaded;

            if (IsMoveable)
            {
                ContentRendered -= MultiMessageBoxMoveableWindow_ContentRendered;
                ContentRendered += MultiMessageBoxMoveableWindow_ContentRendered;

                // IMPORTANT : Initially we set the opacity to 0 and in the 'ContentRendered' eventhandler we set it to 1.
                // Reason is, because we need to know the exact WPF ActualHeight because of definition of the bottom of the screen
                // in the 'SetScrollViewerMaxHeightForScreen' method.
                this.Opacity = 0;
            }

            // Clearing the local height limits leaves the height to SizeToContent set further
            // down.
            ContentGrid.ClearValue(FrameworkElement.MaxHeightProperty);
            ContentGrid.ClearValue(FrameworkElement.MinHeightProperty);

            // Wraps the base window's mainBorder in a styled group box; TryFindResource yields
            // null for a missing key, so absent resources leave style or background unset instead
            // of throwing.
            var contentGrp = new GroupBox
            {
                Style = this.TryFindResource("NoHeaderItemGroupBox") as Style,
                Background = this.TryFindResource("Background1Brush") as SolidColorBrush,
                Content = mainBorder,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                MaxWidth = 600,
                UseLayoutRounding = true // reduce glitch drawing
            };
            ClearValue(ContentProperty);
            Content = contentGrp;
            // The window's MaxWidth follows the group box, so both are capped at 600.
            MaxWidth = contentGrp.MaxWidth;

            // Leaves 24 units above the scroller; the margin goes back to zero when there is
            // neither title text nor icon.
            this.ContentScroller.Margin = new Thickness(0, 24, 0, 0);

            SizeToContent = SizeToContent.Height;

            topRow.Visibility = Visibility.Collapsed;
            bottomRow.Visibility = Visibility.Collapsed;

            if (string.IsNullOrWhiteSpace(this.messageTitle.Text) && messageIcon.Source == null) { this.ContentScroller.Margin = new Thickness(0); }
        }

        private void MultiMessageBoxMoveableWindow_ContentRendered(object sender, EventArgs e)
        {
            // Hooked here rather than in the constructor, so DPI changes only recalculate after
            // the first calculation has been made.
            this.DpiChanged -= MultiMessageBoxMoveableWindow_DpiChanged;
            this.DpiChanged += MultiMessageBoxMoveableWindow_DpiChanged;

            SolverenMessageBoxWindow.SetScrollViewerMaxHeightForScreen(IsMoveable, this, ContentScroller, mainBorder, messageTitle);

            // ClearValue returns Opacity to its style or default value, undoing the 0 set in
            // UpdateGuiStyle, and it runs only after the height has been limited to the screen.
            this.ClearValue(OpacityProperty);
        }

        private void MultiMessageBoxMoveableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the window has loaded.
            this.WindowState = WindowState.Normal; // must be handeled after load to initialize state
        }

        private void MultiMessageBoxMoveableWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            // Repeats the same screen-height limit as after the first render so it follows the new
            // DPI.
            SolverenMessageBoxWindow.SetScrollViewerMaxHeightForScreen(IsMoveable, this, ContentScroller, mainBorder, messageTitle);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The base handler runs first, then DragMove moves the window while the button is
            // held.
            this.DragMove();
        }

        /// <summary>
        /// Always true here; UpdateGuiStyle reads it to turn on the hidden-until-rendered start,
        /// and it is passed to the screen-height calculation.
        /// </summary>
        public override bool IsMoveable
        {
            get
            {
                return true;
            }
        }
    }
}
