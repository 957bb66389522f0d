/*
 * Shows a copy of a ListBox's selected item in an adorner over the list's ScrollViewer, so the
 * selection stays on screen at the nearest edge when scrolled out of view. Setting Active on a
 * ListBox, at once or on its first Loaded, picks a target ScrollViewer and builds the adorner; a
 * selection or size change tears it down and builds a new one. The per-list ScrollChanged delegate
 * is kept in a private attached property so removal can detach it from the host. Each scroll
 * recomputes the adorner's Margin from the selected container's position, and mouse wheel input on
 * the adorner is re-raised on the ListBox.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using EnumerableExtensions;
using Microsoft.Xaml.Behaviors;

namespace DentalGUIHelper;

public class StickyScrollListBoxAdorner : ControlAdorner
{
    private bool _isMouseDownOnAdorner;

    /// <summary>
    /// The list whose selection is mirrored and which receives forwarded wheel and deselect
    /// actions; the constructor rejects null.
    /// </summary>
    private ListBox TargetListBox { get; init; }

    /// <summary>
    /// Holds the ScrollChanged delegate attached to the host viewer for this list; a null value
    /// means nothing is currently attached, which TargetScrollViewer_Changed and DoAddAdorner both
    /// test.
    /// </summary>
    private static readonly DependencyProperty ScrollChangedHandlerProperty = DependencyProperty.RegisterAttached(
        "ScrollChangedHandler",
        typeof(ScrollChangedEventHandler),
        typeof(StickyScrollListBoxAdorner));

    public static readonly DependencyProperty TargetScrollViewerProperty = DependencyProperty.RegisterAttached(
        "TargetScrollViewer",
        typeof(ScrollViewer),
        typeof(StickyScrollListBoxAdorner),
        new PropertyMetadata(null)
        {
            PropertyChangedCallback = new PropertyChangedCallback(TargetScrollViewer_Changed),
        });

    private static ScrollChangedEventHandler GetScrollChangedHandler(DependencyObject obj)
    {
        return (ScrollChangedEventHandler)obj.GetValue(ScrollChangedHandlerProperty);
    }

    private static void SetScrollChangedHandler(DependencyObject obj, ScrollChangedEventHandler value)
    {
        obj.SetValue(ScrollChangedHandlerProperty, value);
    }

    /// <summary>
    /// Gets or sets the target ScrollViewer that is used to calculate
    /// the <see cref="StickyScrollListBoxAdorner"/> offset and visibility.
    /// </summary>
    /// <remarks>
    /// The target also acts as a host for the <see cref="StickyScrollListBoxAdorner"/>,
    /// which means that it needs to be the same instance as the <see cref="ControlAdorner.AdornedElement"/>
    /// or a <see cref="ScrollViewer"/> that is a descendant of it.
    /// </remarks>
    public static ScrollViewer GetTargetScrollViewer(DependencyObject obj)
    {
        return (ScrollViewer)obj.GetValue(TargetScrollViewerProperty);
    }

    public static void SetTargetScrollViewer(DependencyObject obj, ScrollViewer value)
    {
        obj.SetValue(TargetScrollViewerProperty, value);
    }

    /// <summary>
    /// NaN, the default, leaves the placeholder item's Width unset so it sizes itself; LayoutHeight
    /// works the same way for Height.
    /// </summary>
    public static readonly DependencyProperty LayoutWidthProperty = DependencyProperty.RegisterAttached(
        "LayoutWidth",
        typeof(double),
        typeof(StickyScrollListBoxAdorner),
        new PropertyMetadata(double.NaN));

    public static double GetLayoutWidth(DependencyObject obj)
    {
        return (double)obj.GetValue(LayoutWidthProperty);
    }

    public static void SetLayoutWidth(DependencyObject obj, double value)
    {
        obj.SetValue(LayoutWidthProperty, value);
    }

    public static readonly DependencyProperty LayoutHeightProperty = DependencyProperty.RegisterAttached(
        "LayoutHeight",
        typeof(double),
        typeof(StickyScrollListBoxAdorner),
        new PropertyMetadata(double.NaN));

    public static double GetLayoutHeight(DependencyObject obj)
    {
        return (double)obj.GetValue(LayoutHeightProperty);
    }

    public static void SetLayoutHeight(DependencyObject obj, double value)
    {
        obj.SetValue(LayoutHeightProperty, value);
    }

    public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(
        "Active",
        typeof(bool),
        typeof(StickyScrollListBoxAdorner),
        new PropertyMetadata
        {
            PropertyChangedCallback = new PropertyChangedCallback(ActiveChanged),
        });

    public static bool GetActive(DependencyObject obj)
    {
        return (bool)obj.GetValue(ActiveProperty);
    }

    public static void SetActive(DependencyObject obj, bool value)
    {
        obj.SetValue(ActiveProperty, value);
    }

    private static void ActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListBox listBox)
        {
            return;
        }

        if (e.NewValue is true)
        {
            // An already loaded list can be searched for its ScrollViewer now; before loading the
            // template may not yet have created one.
            if (listBox.IsLoaded)
            {
                if (GetTargetScrollViewer(listBox) == null)
                {
                    SetTargetScrollViewer(listBox, UIHelper.FindChild<ScrollViewer>(listBox));
                }

                DoAddAdorner(listBox);

                return;
            }

            // Load it when it's needed
            listBox.Loaded -= Active_Loaded;
            // Removing before adding keeps repeated activations before loading from stacking
            // several Loaded handlers.
            listBox.Loaded += Active_Loaded;
        }
        else
        {
            DoRemoveAdorner(listBox);
        }
    }

    private static void Active_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ListBox listBox)
        {
            return;
        }

        // Runs once per activation; Active is read again because it may have been cleared before
        // the list loaded.
        listBox.Loaded -= Active_Loaded;

        if (GetActive(listBox))
        {
            if (GetTargetScrollViewer(listBox) == null)
            {
                SetTargetScrollViewer(listBox, UIHelper.FindChild<ScrollViewer>(listBox));
            }

            DoAddAdorner(listBox);
        }
        else
        {
            DoRemoveAdorner(listBox);
        }
    }

    /// <summary>
    /// Listen to the target ScrollViewer so we can keep track of its ScrollChanged
    /// event and trigger a margin calculation for Adorner's position
    /// </summary>
    private static void TargetScrollViewer_Changed(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not ListBox listBox)
        {
            return;
        }

        var scrollChangedHandler = GetScrollChangedHandler(listBox);
        // With no stored handler no adorner is currently attached, so there is nothing to move;
        // the first target chosen by activation lands here and DoAddAdorner is then called
        // explicitly.
        if (scrollChangedHandler == null)
        {
            return;
        }

        if (e.OldValue is ScrollViewer oldScrollViewer)
        {
            // The property already holds the new viewer, so the old one is passed to find and
            // remove the adorners it hosts.
            DoRemoveAdorner(listBox, oldScrollViewer);

            // Don't leak memory by holding on to a ScrollChanged event handler
            oldScrollViewer.RemoveHandler(ScrollViewer.ScrollChangedEvent, scrollChangedHandler);
        }

        if (e.NewValue is ScrollViewer)
        {
            DoAddAdorner(listBox);
        }
    }

    private static void DoAddAdorner(ListBox listBox)
    {
        if (listBox is not { } targetListBox)
        {
            return;
        }

        if (GetTargetScrollViewer(targetListBox) is not { } adornerHostScroll)
        {
            return;
        }

        // Each call creates a new adorner instance, and that instance's methods are what the
        // handlers below subscribe.
        var adorner = new StickyScrollListBoxAdorner(adornerHostScroll, targetListBox);
        adornerHostScroll.TryAddAdorner(adorner);
        // Raises the preview wheel event on the list so its scrolling logic sees input that landed
        // on the adorner.
        adorner.PreviewMouseWheel += delegate(object o, MouseWheelEventArgs e)
        {
            var wasHandled = e.Handled;
            adorner.RaiseEventOnTargetListBox(PreviewMouseWheelEvent, e);
            // Restore the prior state so the bubbling MouseWheel handler below still runs.
            e.Handled = wasHandled;
        };
        // The bubbling wheel event is also forwarded, and marks the original handled.
        adorner.MouseWheel += delegate(object o, MouseWheelEventArgs e)
        {
            adorner.RaiseEventOnTargetListBox(MouseWheelEvent, e);
        };

        var behaviors = Interaction.GetBehaviors(targetListBox);
        // Click-to-deselect is wired only when a ListBoxDeselectableBehavior is attached to the
        // list, mirroring its behavior on the adorner.
        if (behaviors != null && behaviors.OfType<ListBoxDeselectableBehavior>().Any())
        {
            adorner.PreviewMouseLeftButtonDown += adorner.AdornerDeselectOnClick_PreviewMouseLeftButtonDown;
            adorner.MouseLeftButtonUp += adorner.AdornerDeselectOnClick_MouseLeftButtonUp;
        }

        targetListBox.SelectionChanged -= adorner.ListBox_AdornerLayoutAffectingPropertyChanged;
        // A selection or size change rebuilds the adorner, since its content, size and position
        // depend on both.
        targetListBox.SelectionChanged += adorner.ListBox_AdornerLayoutAffectingPropertyChanged;

        targetListBox.SizeChanged -= adorner.ListBox_AdornerLayoutAffectingPropertyChanged;
        targetListBox.SizeChanged += adorner.ListBox_AdornerLayoutAffectingPropertyChanged;

        var previousScrollChangedHandler = GetScrollChangedHandler(targetListBox);
        // A handler left from an earlier adorner is detached here and, if still stored, reused
        // below rather than recreated.
        if (previousScrollChangedHandler != null)
        {
            // Don't leak memory by holding on to a ScrollChanged event handler
            adornerHostScroll.RemoveHandler(ScrollViewer.ScrollChangedEvent, previousScrollChangedHandler);
        }

        ScrollViewer targetScrollViewer = adornerHostScroll ?? UIHelper.FindChild<ScrollViewer>(targetListBox);

        if (targetScrollViewer != null)
        {
            // Create a new scroll changed handler for current ListBox
            if (previousScrollChangedHandler == null)
            {
                previousScrollChangedHandler = delegate(object o, ScrollChangedEventArgs e)
                {
                    // Events that report no offset change, such as extent or viewport resizes,
                    // skip the margin update.
                    if (e.VerticalChange == 0 && e.HorizontalChange == 0)
                    {
                        return;
                    }

                    adorner.CalculateMargin(targetListBox, targetScrollViewer);
                };

                SetScrollChangedHandler(targetListBox, previousScrollChangedHandler);
            }

            // Removing before adding keeps the host from calling the same delegate twice per
            // scroll.
            adornerHostScroll.RemoveHandler(ScrollViewer.ScrollChangedEvent, previousScrollChangedHandler);
            adornerHostScroll.AddHandler(ScrollViewer.ScrollChangedEvent, previousScrollChangedHandler);

            // call once on creation
            adorner.CalculateMargin(targetListBox, targetScrollViewer);
        }
    }

    private void RaiseEventOnTargetListBox(RoutedEvent routedEvent, MouseWheelEventArgs e)
    {
        if (TargetListBox is not { } targetListBox || routedEvent is not { } currentEvent || e is not { } eventArgs)
        {
            return;
        }

        // The original event is handled so it does not continue routing from the adorner as well.
        eventArgs.Handled = true;
        // A new args object is raised so it starts unhandled and carries its own RoutedEvent, with
        // the original source kept.
        var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
        {
            RoutedEvent = currentEvent,
            Source = e.Source,
        };

        targetListBox.RaiseEvent(eventArg);
    }

    private void AdornerDeselectOnClick_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // This flag is used so that MouseLeftButtonUp is only treated as a "deselect" action
        // when it comes after a down click on the Adorner.
        _isMouseDownOnAdorner = true;
    }

    private void AdornerDeselectOnClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (!_isMouseDownOnAdorner)
        {
            return;
        }

        _isMouseDownOnAdorner = false;

        // Nothing to clear when the list has no selection.
        if (TargetListBox is not { SelectedItem: { } } targetListBox)
        {
            return;
        }

        var bindingExpression = targetListBox.GetBindingExpression(Selector.SelectedItemProperty);

        if (bindingExpression is { })
        {
            // Looks up the binding's path as one property on the bound data item; a dotted path
            // finds no property, so nothing is written then.
            PropertyInfo itemSelectedProperty = bindingExpression.DataItem.GetType().GetProperty(bindingExpression.ParentBinding.Path.Path);
            if (itemSelectedProperty is { CanWrite: true })
            {
                // Writing null to the source lets the binding push the empty selection back to the
                // list, rather than breaking the binding with a local value.
                itemSelectedProperty.SetValue(bindingExpression.DataItem, null);
            }
        }
        else
        {
            // Without a binding, clearing the local value drops the selection.
            targetListBox.ClearValue(Selector.SelectedItemProperty);
        }
    }

    private void ListBox_AdornerLayoutAffectingPropertyChanged(object sender, EventArgs e)
    {
        if (sender is not ListBox listBox)
        {
            return;
        }

        // Removing first detaches the old adorner's list events and scroll handler, so the rebuild
        // leaves only one adorner and one handler.
        DoRemoveAdorner(listBox);
        DoAddAdorner(listBox);
    }

    public StickyScrollListBoxAdorner(
        UIElement adornedElement,
        ListBox targetListBox)
        : base(adornedElement)
    {
        TargetListBox = targetListBox ?? throw new ArgumentNullException(nameof(targetListBox));

        // Every binding uses the list as source, so the placeholder follows its data context, item
        // style, template, selection, visibility, content alignment and layout size.
        Binding dataContextBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(DataContextProperty),
        };

        Binding itemContainerStyleBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(ItemsControl.ItemContainerStyleProperty),
        };

        Binding itemTemplateBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(ItemsControl.ItemTemplateProperty),
        };

        Binding selectedItemBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(Selector.SelectedItemProperty),
        };

        Binding visibilityBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(VisibilityProperty),
        };

        Binding horizontalContentAlignmentBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(Control.HorizontalContentAlignmentProperty),
        };

        Binding verticalContentAlignmentBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(Control.VerticalContentAlignmentProperty),
        };

        Binding widthBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(LayoutWidthProperty),
        };

        Binding heightBinding = new()
        {
            Source = targetListBox,
            Path = new PropertyPath(LayoutHeightProperty),
        };

        var placeHolderListBoxItem = new ListBoxItem();
        placeHolderListBoxItem.SetBinding(DataContextProperty, dataContextBinding);
        placeHolderListBoxItem.SetBinding(StyleProperty, itemContainerStyleBinding);
        placeHolderListBoxItem.SetBinding(ContentControl.ContentTemplateProperty, itemTemplateBinding);
        // The selected item becomes the placeholder's content, drawn with the list's item
        // template.
        placeHolderListBoxItem.SetBinding(ContentControl.ContentProperty, selectedItemBinding);
        placeHolderListBoxItem.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
        placeHolderListBoxItem.SetBinding(Control.HorizontalContentAlignmentProperty, horizontalContentAlignmentBinding);
        placeHolderListBoxItem.SetBinding(Control.VerticalContentAlignmentProperty, verticalContentAlignmentBinding);
        placeHolderListBoxItem.SetBinding(WidthProperty, widthBinding);
        placeHolderListBoxItem.SetBinding(HeightProperty, heightBinding);
        // Marked selected so the item container style renders it in its selected state.
        placeHolderListBoxItem.IsSelected = true;

        Child = placeHolderListBoxItem;
        // Stays collapsed until CalculateMargin finds the real selected container and places the
        // copy.
        Visibility = Visibility.Collapsed;
    }

    private void CalculateMargin(
        ListBox listBox,
        ScrollViewer scrollViewer,
        bool isRetry = false)
    {
        if (listBox == null || scrollViewer == null)
        {
            return;
        }

        // Fails when the selected item has no generated container, for example when virtualized
        // out of view, or when the viewer has no ScrollContentPresenter.
        if (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) is not ListBoxItem selectedContainer ||
            UIHelper.FindChild<ScrollContentPresenter>(scrollViewer) is not { } scrollContentPresenter)
        {
            // Retry once in case ListBoxItem wasn't fully initialized as expected.
            if (!isRetry)
            {
                // One retry is queued at Loaded priority; the retry itself queues nothing further.
                listBox.Dispatcher.BeginInvoke(new Action(() => CalculateMargin(listBox, scrollViewer, isRetry: true)), DispatcherPriority.Loaded);
            }

            // With no selection, the adorner's margin and visibility are left as they are.
            if (listBox.SelectedItem == null)
            {
                return;
            }

            // The calculation below assumes that items lay out end-to-end in a
            // horizontal or vertical direction, which holds true for a ListBox
            // using the default ItemsPanel, i.e. VirtualizingStackPanel.
            var selectedIndexRatio = (double)listBox.SelectedIndex / listBox.Items.Count;
            // Compares the selection's relative place in the list with the scroll position's
            // relative place. Example: index 10 of 100 gives 0.1; offset 500 with extent 2000 and
            // viewport 400 gives 500/1600 = 0.3125, so the item lies above and the top margin is
            // 0; index 80 gives 0.8, so the top margin becomes 400 minus the adorner height.
            var selectedOffsetHorizontalRatio = scrollViewer.HorizontalOffset / Math.Max(1, scrollViewer.ExtentWidth - scrollViewer.ViewportWidth);
            // The divisor is kept at least 1 so content that fits the viewport does not divide by
            // zero or a negative.
            var selectedOffsetVerticalRatio = scrollViewer.VerticalOffset / Math.Max(1, scrollViewer.ExtentHeight - scrollViewer.ViewportHeight);
            Margin = new Thickness(
                    selectedIndexRatio < selectedOffsetHorizontalRatio ? 0 : Math.Max(0, scrollViewer.ViewportWidth - ActualWidth),
                    selectedIndexRatio < selectedOffsetVerticalRatio ? 0 : Math.Max(0, scrollViewer.ViewportHeight - ActualHeight),
                    0,
                    0);
            return;
        }

        // Position of the real selected item relative to the visible content area, in the same
        // coordinates as the Margin.
        var scrollContentPresenterPosition = selectedContainer.TranslatePoint(new Point(0, 0), scrollContentPresenter);
        // The widths and heights are floored at 0 so Clamp's minimum never exceeds its maximum,
        // which would make it throw.
        var bounds = new Rect(
            x: 0,
            y: 0,
            width: Math.Max(0, scrollViewer.ViewportWidth - selectedContainer.ActualWidth),
            height: Math.Max(0, scrollViewer.ViewportHeight - selectedContainer.ActualHeight));
        // Clamping keeps the copy over the real item while it is visible and pins it to an edge
        // once it scrolls out. Example: viewport 400, item height 30; item at Y -120 gives 0, at
        // 150 gives 150, at 600 gives 370.
        var position = new Point(
            x: Math.Clamp(scrollContentPresenterPosition.X, bounds.Left, bounds.Right),
            y: Math.Clamp(scrollContentPresenterPosition.Y, bounds.Top, bounds.Bottom));

        Margin = new Thickness(position.X, position.Y, 0, 0);
        Visibility = Visibility.Visible;
    }

    private static void DoRemoveAdorner(ListBox listBox, UIElement adornerHostScrollHandler = null)
    {
        if (listBox is not { } targetListBox)
        {
            return;
        }

        // The explicit host lets TargetScrollViewer_Changed clean up the viewer the property no
        // longer points to.
        UIElement targetHostScrollHandler = adornerHostScrollHandler ?? GetTargetScrollViewer(targetListBox);

        if (targetHostScrollHandler == null)
        {
            return;
        }

        if (targetHostScrollHandler.GetAdorners<StickyScrollListBoxAdorner>() is { } adorners)
        {
            // Each hosted adorner's list subscriptions are dropped before removal, so the list
            // keeps no references to removed adorners.
            adorners.ForEach(delegate(StickyScrollListBoxAdorner adorner)
            {
                targetListBox.SelectionChanged -= adorner.ListBox_AdornerLayoutAffectingPropertyChanged;
                targetListBox.SizeChanged -= adorner.ListBox_AdornerLayoutAffectingPropertyChanged;
            });
        }

        targetHostScrollHandler.TryRemoveAdorners<StickyScrollListBoxAdorner>();

        // The stored delegate is detached from this host before the property is cleared below.
        if (GetScrollChangedHandler(targetListBox) is { } scrollChangedHandler)
        {
            // Don't leak memory by holding on to a ScrollChanged event handler.
            targetHostScrollHandler.RemoveHandler(ScrollViewer.ScrollChangedEvent, scrollChangedHandler);
        }

        // Allow freshly created handlers to be attached.
        targetListBox.ClearValue(ScrollChangedHandlerProperty);
    }
}
