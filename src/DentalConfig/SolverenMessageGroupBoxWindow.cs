/*
 * Turns the base message box into a group-box style dialog. After the base constructor builds the
 * standard layout, UpdateGuiStyle reparents MainGrid into a new GroupBox, changes grid spans,
 * margins and resources, and hooks ContentRendered. On first render, if the setting asks for it,
 * validation error handlers are attached under messageExtraContent. Each error event then
 * recomputes validity and enables or disables the first button of owned group-box windows. A
 * separate class holds the text, command and history flag of a notification action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
    public class SolverenMessageGroupBoxWindow : SolverenMessageBoxWindow
    {
        /// <summary>
        /// Both constructors let the base create the named elements (UpperStripe, MainGrid,
        /// buttonPanel and so on) first, and then restyle them.
        /// </summary>
        public SolverenMessageGroupBoxWindow(string description, string title, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options, DataTemplate dataTemplate, object data, SolverenMessageGroupBox.SolverenMessageGroupBoxStatus status, SolverenMessageBoxSetting setting = null) : base(description, title, button, icon, defaultResult, options, dataTemplate, data, status, setting)
        {
            UpdateGuiStyle();
        }

        public SolverenMessageGroupBoxWindow(string description, string title, string iconKeyword, MessageBoxButton button, MessageBoxResult defaultResult, MessageBoxOptions options, DataTemplate dataTemplate, object data, SolverenMessageGroupBox.SolverenMessageGroupBoxStatus status, SolverenMessageBoxSetting setting = null) : base(description, title, iconKeyword, button, defaultResult, options, dataTemplate, data, status, setting)
        {
            UpdateGuiStyle();
        }

        private void UpdateGuiStyle()
        {
            Grid.SetRowSpan(UpperStripe, 1);
            // The scroller and button panel move to column 0 and span two columns, so they stretch
            // across the full grid width.
            Grid.SetColumn(messageScroller, 0);
            Grid.SetColumnSpan(messageScroller, 2);
            Grid.SetColumn(buttonPanel, 0);
            Grid.SetColumnSpan(buttonPanel, 2);
            Grid.SetRowSpan(messageIconRecoloredPresenter, 1);
            messageIconRecoloredPresenter.VerticalAlignment = VerticalAlignment.Center;
            messageTitle.VerticalAlignment = VerticalAlignment.Center;

            var groupBox = new GroupBox();
            // MainGrid has to leave messageBoxContainer before it becomes the GroupBox content,
            // because a WPF element can have only one logical parent.
            messageBoxContainer.Children.Remove(MainGrid);
            groupBox.Content = MainGrid;
            // TryFindResource returns null when the key is missing, so the as casts leave Style or
            // Background null rather than throwing.
            groupBox.Style = TryFindResource("SolverenMessageGroupBox") as Style;
            groupBox.Background = TryFindResource("Background1Brush") as SolidColorBrush;
            groupBox.Margin = new Thickness(0);
            groupBox.Padding = new Thickness(0);
            // The group box is limited to a width between 437 and 600 units and a height of at
            // least 250, and it is centred horizontally.
            groupBox.MaxWidth = 600;
            groupBox.MinWidth = 437;
            groupBox.MinHeight = 250;
            groupBox.HorizontalAlignment = HorizontalAlignment.Center;

            // ClearValue removes the local values on the container, so the group box now sets the
            // minimum height.
            messageBoxContainer.ClearValue(MinHeightProperty);
            messageBoxContainer.ClearValue(ContentControl.ContentProperty);
            messageBoxContainer.Children.Add(groupBox);
            messageBoxContainer.Background = Brushes.Transparent;

            MainGrid.Margin = new Thickness(36);
            MainGrid.HorizontalAlignment = HorizontalAlignment.Stretch;
            messageTitle.HorizontalAlignment = HorizontalAlignment.Left;
            messageDescription.HorizontalAlignment = HorizontalAlignment.Left;
            messageDescription.Margin = new Thickness(0);
            buttonPanel.Margin = new Thickness(0, 24, -10, 0);
            messageScroller.Margin = new Thickness(0, 12, 0, 0);
            // Visibility is read only once, at construction, so the 24-unit gap under the title
            // reflects whether extra content was visible at that moment.
            if (messageExtraContent.Visibility == Visibility.Visible)
                messageTitle.Margin = new Thickness(0, 0, 0, 24);
            else
                messageTitle.Margin = new Thickness(0);

            // The as double? cast gives null if the resource is missing or is not a double, and
            // then the description keeps its current font size.
            var normalFontSize = TryFindResource("NormalFontSize") as double?;
            if (normalFontSize.HasValue)
                messageDescription.FontSize = normalFontSize.Value;

            // After the earlier single-row reset, the upper stripe ends up spanning four rows, and
            // the lower stripe is hidden.
            Grid.SetRowSpan(UpperStripe, 4);
            LowerStripe.Visibility = Visibility.Collapsed;

            // Removing the handler before adding it keeps it subscribed once, even if
            // UpdateGuiStyle runs again.
            ContentRendered -= SolverenMessageGroupBoxWindow_ContentRendered;
            ContentRendered += SolverenMessageGroupBoxWindow_ContentRendered;
        }

        private void SolverenMessageGroupBoxWindow_ContentRendered(object sender, EventArgs e)
        {
            // Wiring waits until the content has rendered, when the visual tree under
            // messageExtraContent exists. The handler then unsubscribes, so this runs only on the
            // first render.
            if (Setting != null && Setting.DisableOkButtonOnValidationError)
            {
                AddOnErrorHandlerToVisualTree(messageExtraContent);
            }
            ContentRendered -= SolverenMessageGroupBoxWindow_ContentRendered;
        }

        /// <summary>
        /// Recursion visits the given object and each of its visual descendants depth-first, and
        /// calls Validation.AddErrorHandler at every visit.
        /// </summary>
        private void AddOnErrorHandlerToVisualTree(DependencyObject dependencyObject)
        {
            Validation.AddErrorHandler(messageExtraContent, MessageExtraContent_OnError);
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                AddOnErrorHandlerToVisualTree(child);
            }
        }

        private void MessageExtraContent_OnError(object sender, ValidationErrorEventArgs e)
        {
            // Each validation error event rechecks the whole extra-content tree and sends the
            // result to the OK buttons of the main window's owned windows.
            EnableOkButton(Application.Current?.MainWindow, IsValid(messageExtraContent));
        }

        /// <summary>
        /// The check is depth-first and stops at the first error. For example, if the second of
        /// three children has an error, the third is never visited and the method returns false.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all
            // of its children (that are dependency objects) are error-free.
            var isValid = !Validation.GetHasError(obj);
            if (!isValid) return false;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); ++i)
            {
                isValid = isValid && IsValid(VisualTreeHelper.GetChild(obj, i));
                if (!isValid) break;
            }

            return isValid;
        }

        private void EnableOkButton(Window w, bool enableOkButton = true)
        {
            try
            {
                if (w == null) return;
                // The enabled state is applied to every SolverenMessageGroupBoxWindow owned by the
                // main window, not only this instance. With no main window, no button changes.
                foreach (var childWindow in w.OwnedWindows)
                {
                    try
                    {
                        // The first child of buttonPanel is treated as the OK button. If that
                        // child is not a Button, or the panel is empty, nothing changes. An
                        // exception on one window is swallowed, so the remaining windows still get
                        // updated.
                        if (childWindow is SolverenMessageGroupBoxWindow box)
                        {
                            if (box.buttonPanel?.Children?.Count > 0)
                            {
                                var buttonOk = box.buttonPanel.Children[0] as Button;
                                if (buttonOk != null)
                                {
                                    buttonOk.IsEnabled = enableOkButton;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // After base handling, a left press that reaches the window starts dragging it with
            // DragMove.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }


        public override bool IsMoveable
        {
            // This always returns false for this window type, whatever the base returns.
            get { return false; }
        }
    }

    /// <summary>
    /// The primary constructor values are copied into fields. Each setter assigns only when the
    /// value differs and raises no change notification.
    /// </summary>
    public class SolverenNotificationAction(string text, ICommand iCommand, bool hideInHistoryWindow = false)
    {
        private string _text = text;
        private ICommand _iCommand = iCommand;
        private bool _hideInHistoryWindow = hideInHistoryWindow;


        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                }
            }
        }

        public ICommand SolverenNotificationActionCommand
        {
            get => _iCommand;
            set
            {
                if (_iCommand != value)
                {
                    _iCommand = value;
                }
            }
        }

        public bool HideInHistoryWindow
        {
            get => _hideInHistoryWindow;
            set
            {
                if (_hideInHistoryWindow != value)
                {
                    _hideInHistoryWindow = value;
                }
            }
        }
    }


}
