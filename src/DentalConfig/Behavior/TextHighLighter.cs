/*
 * Highlights every case-insensitive occurrence of the attached Selection string in a TextBlock or
 * Paragraph by rebuilding its inlines from the attached Text. Changes to Selection, Text,
 * Highlight, Foreground, the placeholder settings or the minimum length all end in SelectText.
 * SelectText aborts the control's pending pass, restores a single Run of the source text and, when
 * the behavior is active, queues MarkText on the dispatcher. A weak table tracks the latest queued
 * operation per control without keeping the control alive. Accessors lazily associate the control,
 * hooking binding and data-context changes to rerun highlighting and hooking Unloaded to detach
 * again.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using static DentalConfig.Behavior.TextBlockHighLighterExtensions;
using Inline = System.Windows.Documents.Inline;
using Paragraph = System.Windows.Documents.Paragraph;
using Run = System.Windows.Documents.Run;

namespace DentalConfig.Behavior;

public class TextHighLighter : DependencyObject
{
    // Behavior control
    private static bool _globalActivation = true;

    /// <summary>
    /// Covers both UIElement hosts (TextBlock) and ContentElement hosts (Paragraph); any other
    /// DependencyObject is silently ignored.
    /// </summary>
    public static void AddMarkedTextChangedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.AddHandler(MarkedTextChangedEvent, handler);
        }
        else if (element is ContentElement contentElement)
        {
            contentElement.AddHandler(MarkedTextChangedEvent, handler);
        }
    }

    public static void RemoveMarkedTextChangedHandler(DependencyObject element, RoutedEventHandler handler)
    {
        if (element is UIElement uiElement)
        {
            uiElement.RemoveHandler(MarkedTextChangedEvent, handler);
        }
        else if (element is ContentElement contentElement)
        {
            contentElement.RemoveHandler(MarkedTextChangedEvent, handler);
        }
    }

    /// <summary>
    /// A change goes straight to SelectText, which schedules a highlight pass using the new value.
    /// </summary>
    public static readonly DependencyProperty SelectionProperty = DependencyProperty.RegisterAttached("Selection", typeof(string), typeof(TextHighLighter),
        new PropertyMetadata(SelectText));

    /// <summary>
    /// Source string that the inlines are rebuilt from; its change callback associates the control
    /// and reruns highlighting, so old highlights do not survive a new text.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(TextHighLighter),
        new PropertyMetadata(SourceChanged));

    /// <summary>
    /// Default 2; the validate callback makes SetValue reject values outside 1..255, and the coerce
    /// callback clamps to the same range.
    /// </summary>
    public static readonly DependencyProperty MinimumSelectionLengthProperty = DependencyProperty.RegisterAttached("MinimumSelectionLength",
        typeof(int), typeof(TextHighLighter), new PropertyMetadata(2, MinimumSelectionLengthChangedCallback, CoerceMinimumSelectionLengthCallback), ValidateMinimumSelectionLength);

    /// <summary>
    /// Returns UnsetValue for a non-int base value, otherwise clamps into 1..255.
    /// </summary>
    private static object CoerceMinimumSelectionLengthCallback(DependencyObject d, object baseValue)
    {
        int value;
        if (baseValue is not int integer)
        {
            return DependencyProperty.UnsetValue;
        }

        value = integer;
        // Ensure that value is within the range
        if (value < 1)
        {
            value = 1;
        }
        else if (value > 255)
        {
            value = 255;
        }

        return value;
    }

    /// <summary>
    /// Recoerces, then reruns highlighting so the new threshold applies to the current Selection at
    /// once.
    /// </summary>
    private static void MinimumSelectionLengthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        d.CoerceValue(MinimumSelectionLengthProperty);
        Reselect(d);
    }

    private static bool ValidateMinimumSelectionLength(object value)
    {
        if (value is int length)
        {
            return length >= 1 && length <= 255;
        }

        return false;
    }

    /// <summary>
    /// Every highlight refresh passes through here. The pending operation is aborted first so a
    /// stale pass cannot overwrite the result. The source text is restored next, so previous
    /// highlights disappear even when the behavior turns out to be inactive. Selection and brushes
    /// are captured now, not when the queued MarkText runs.
    /// </summary>
    private static void SelectText(DependencyObject control, DependencyPropertyChangedEventArgs e)
    {
        if(!(control is System.Windows.Documents.Paragraph || control is System.Windows.Controls.TextBlock))
            throw new ArgumentException("control must be a TextBlock or Paragraph");

        // Cancel any pending updates
        if (DispatcherOperations.TryGetValue(control, out var dp))
        {
            try
            {
                // Abort can throw if the operation already finished; the failure is ignored, and
                // the entry is removed either way in finally.
                dp.Abort();
            }
            catch
            {
                // Operation may have already completed or been disposed
            }
            finally
            {
                DispatcherOperations.Remove(control);
            }
        }

        RestoreSourceText(control);

        // IsActive has no change callback, so switching it on only takes effect at the next
        // refresh triggered by another property.
        if (!_globalActivation || !GetIsActive(control)) return;

        var selection = GetSelection(control);
        // MarkText runs later on the control's dispatcher, so rapid changes made before the queue
        // drains abort one another, leaving only the last pass.
        var operation = control.Dispatcher.BeginInvoke(MarkText, control, selection, GetBrushes(control));

        // Register for new operation so we can track it.
        DispatcherOperations.AddOrUpdate(control, operation);

        // Define cleanup handler to remove operation after completion or abortion
        void CleanupHandler(object sender, EventArgs e)
        {
            // Detaches from both events so the handler runs once and stops referencing the
            // operation.
            operation.Completed -= CleanupHandler;
            operation.Aborted -= CleanupHandler;

            // Remove from collection only if this operation is still the current one
            if (DispatcherOperations.TryGetValue(control, out var current) && ReferenceEquals(current, operation))
            {
                DispatcherOperations.Remove(control);
            }
        }

        operation.Completed += CleanupHandler;
        operation.Aborted += CleanupHandler;
    }

    /// <summary>
    /// Replaces all inlines with one Run holding the attached Text and throws for any other control
    /// type; MarkText later reads this Run back as its content.
    /// </summary>
    private static void RestoreSourceText(DependencyObject control)
    {
        if (control is TextBlock tb)
        {
            var text = GetText(tb);
            tb.Inlines.Clear();
            tb.Inlines.Add(new Run(text));
        }
        else if (control is Paragraph paragraph)
        {
            var text = GetText(paragraph);
            paragraph.Inlines.Clear();
            paragraph.Inlines.Add(new Run(text));
        }
        else
        {
            throw new ArgumentException($"Invalid type: {control?.GetType()}");
        }
    }

    /// <summary>
    /// Optional override; when null, GetBrushes falls back to the read-only default.
    /// </summary>
    public static readonly DependencyProperty HighlightProperty = DependencyProperty.RegisterAttached("Highlight", typeof(Brush), typeof(TextHighLighter),
        new PropertyMetadata(null, SelectText));

    /// <summary>
    /// Looked up once, when the class is initialized, in the current application's resources; it
    /// falls back to yellow when there is no application or no matching brush, and later resource
    /// changes are not picked up.
    /// </summary>
    private static readonly DependencyPropertyKey DefaultHighlightPropertyKey = DependencyProperty.RegisterReadOnly("DefaultHighlight",
        typeof(Brush), typeof(TextHighLighter),
        new PropertyMetadata(Application.Current?.TryFindResource("SecondaryAccentBrush") as Brush ?? Brushes.Yellow));

    public static readonly DependencyProperty DefaultHighlightProperty = DefaultHighlightPropertyKey.DependencyProperty;

    public static readonly DependencyProperty ForegroundProperty = DependencyProperty.RegisterAttached("Foreground", typeof(Brush), typeof(TextHighLighter),
        new PropertyMetadata(null, SelectText));

    /// <summary>
    /// Resolved once in the same way as the highlight default, falling back to black.
    /// </summary>
    private static readonly DependencyPropertyKey DefaultForegroundPropertyKey = DependencyProperty.RegisterReadOnly("DefaultForeground",
        typeof(Brush), typeof(TextHighLighter),
        new PropertyMetadata(Application.Current?.TryFindResource("MaterialDesignBody") as Brush ?? Brushes.Black));

    public static readonly DependencyProperty DefaultForegroundProperty = DefaultForegroundPropertyKey.DependencyProperty;

    /// <summary>
    /// Defaults to false, so highlighting stays off until IsActive is set.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(TextHighLighter),
        new PropertyMetadata(false));

    /// <summary>
    /// Only consulted for a TextBlock whose direct parent is a ScrollViewer.
    /// </summary>
    public static readonly DependencyProperty ScrollToFirstHighlightProperty = DependencyProperty.RegisterAttached("ScrollToFirstHighlight",
        typeof(bool), typeof(TextHighLighter), new PropertyMetadata(propertyChangedCallback: null));

    /// <summary>
    /// When on and a match exists, the whole content is replaced by PlaceHolderText instead of
    /// highlighted runs.
    /// </summary>
    public static readonly DependencyProperty ShowPlaceholderTextWhenSelectionIsFoundProperty = DependencyProperty.RegisterAttached(
        "ShowPlaceholderTextWhenSelectionIsFound", typeof(bool), typeof(TextHighLighter),
        new PropertyMetadata(false, SelectText));
    
    public static readonly DependencyProperty PlaceHolderTextProperty = DependencyProperty.RegisterAttached(
        "PlaceHolderText", typeof(string), typeof(TextHighLighter), new PropertyMetadata(null, SelectText));

    /// <summary>
    /// Written by MarkText after each pass, so bindings can react to whether the Selection occurs
    /// in the text.
    /// </summary>
    public static readonly DependencyProperty IsSelectionFoundProperty = DependencyProperty.RegisterAttached(
        "IsSelectionFound", typeof(bool), typeof(TextHighLighter), new PropertyMetadata(false));

    /// <summary>
    /// Bubbles from the TextBlock or Paragraph after every MarkText outcome, including no match and
    /// a too-short selection.
    /// </summary>
    public static readonly RoutedEvent MarkedTextChangedEvent = EventManager.RegisterRoutedEvent(
        "MarkedTextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextHighLighter));

    /// <summary>
    /// Maps each control to its latest queued MarkText operation; weak keys let collected controls
    /// drop their entries.
    /// </summary>
    private static readonly ConditionalWeakTable<DependencyObject, DispatcherOperation> DispatcherOperations = new();

    /// <summary>
    /// Per-element flag that prevents duplicate event subscriptions; it is reset on Unloaded so a
    /// reloaded control subscribes again.
    /// </summary>
    private static readonly DependencyProperty IsAssociatedProperty = DependencyProperty.RegisterAttached("IsAssociated",
        typeof(bool), typeof(TextHighLighter),
        new PropertyMetadata(false));

    /// <summary>
    /// Rebuilds the inlines around matches of highlightText, found case-insensitively in the
    /// current culture. An empty or too-short selection, or no match, leaves the restored plain Run
    /// in place and only updates IsSelectionFound and raises the event.
    /// </summary>
    internal static void MarkText(DependencyObject control, string highlightText, (Brush highlight, Brush foreground) brushes)
    {
        if (control is not TextBlock && control is not Paragraph)
            throw new ArgumentException("control must be a TextBlock or Paragraph");

        if (string.IsNullOrEmpty(highlightText) || highlightText.Length < GetMinimumSelectionLength(control))
        {
            SetIsSelectionFound(control is TextBlock ? control : control as Paragraph, false);
            RaiseMarkedTextChangedEvent(control as TextBlock, control as Paragraph);
            return;
        }

        // Reads the control's current inline text, which after RestoreSourceText equals the
        // attached Text.
        var content = ExtractText(control);

        var highlightStart = content.IndexOf(highlightText, StringComparison.CurrentCultureIgnoreCase);
        if(highlightStart < 0)
        {
            SetIsSelectionFound(control, false);
            RaiseMarkedTextChangedEvent(control as TextBlock, control as Paragraph);
            return;
        }

        SetIsSelectionFound(control, true);

        if (GetShowPlaceholderTextWhenSelectionIsFound(control))
        {
            if (control is TextBlock tb)
            {
                tb.Inlines.Clear();
                tb.Inlines.Add(new Run() { Text = GetPlaceHolderText(control) });
                RaiseMarkedTextChangedEvent(tb, null);
            }
            else
            {
                ((Paragraph)control).Inlines.Clear();
                ((Paragraph)control).Inlines.Add(new Run() { Text = GetPlaceHolderText(control) });
                RaiseMarkedTextChangedEvent(null, (Paragraph)control);
            }
            return;
        }

        if (control is TextBlock textBlock)
        {
            textBlock.Inlines.Clear();
        }
        else
        {
            ((Paragraph)control).Inlines.Clear();
        }

        // Each round appends the text before the match and a highlighted run cut from the content,
        // so matches keep the content's casing, then continues on the remainder. For "abcab" and
        // "ab" the runs are "", [ab], "c", [ab], then an empty tail once no match is left.
        while(highlightStart >= 0)
        {
            if (control is TextBlock tb)
            {
                tb.Inlines.AddRange(new Inline[] {
                    new Run(content[..highlightStart]),
                    new Run(content.Substring(highlightStart, highlightText.Length)) { Background = brushes.highlight, Foreground = brushes.foreground }
                });
            }
            else
            {
                ((Paragraph)control).Inlines.AddRange(new Inline[] {
                    new Run(content[..highlightStart]),
                    new Run(content.Substring(highlightStart, highlightText.Length)) { Background = brushes.highlight, Foreground = brushes.foreground }
                });
            }

            content = content.Substring(highlightStart + highlightText.Length);
            highlightStart = content.IndexOf(highlightText, StringComparison.CurrentCultureIgnoreCase);
            if (highlightStart < 0)
            {
                if (control is TextBlock tailBlock)
                {
                    tailBlock.Inlines.Add(new Run(content));
                }
                else
                {
                    ((Paragraph)control).Inlines.InsertAfter(((Paragraph)control).Inlines.LastInline, new Run(content));
                }
            }
        }

        // The first inline is the text before the first match, so its line count times the line
        // height locates the first highlight. With a 3-line prefix and line height 16, the offset
        // is 16 × 2 − 1 = 31.
        if(GetScrollToFirstHighlight(control) && control is TextBlock textbox)
        {
            if(textbox.Parent is ScrollViewer scroller)
            {
                var lines = textbox.Inlines.FirstInline?.GetTextContentFromInline()
                    .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                scroller.ScrollToVerticalOffset(textbox.GetLineHeight() * ((lines?.Length ?? 1) - 1) - 1);
            }
        }

        RaiseMarkedTextChangedEvent(control as TextBlock, control as Paragraph);
    }

    /// <summary>
    /// Raises on the TextBlock when one is given, otherwise on the Paragraph; with neither, nothing
    /// is raised.
    /// </summary>
    private static void RaiseMarkedTextChangedEvent(TextBlock? textBlock, Paragraph? paragraph)
    {
        if (textBlock != null)
        {
            textBlock.RaiseEvent(new RoutedEventArgs(MarkedTextChangedEvent, textBlock));
        }
        else
        {
            if (paragraph != null) paragraph.RaiseEvent(new RoutedEventArgs(MarkedTextChangedEvent, paragraph));
        }
    }

    /// <summary>
    /// Prefers TextBlock.Text. For a Paragraph, or a TextBlock with empty Text, it joins the
    /// non-empty inline texts without separators, and it returns an empty string when there are
    /// none.
    /// </summary>
    private static string ExtractText(DependencyObject control)
    {
        var content = string.Empty;

        if (control is TextBlock tb)
        {
            content = tb.Text;
        }

        if (string.IsNullOrEmpty(content))
        {
            var pars = control.GetTextContentFromInlines()?.ToList();
            if (pars != null && pars.Any())
            {
                content = pars.JoinLines();
            }
        }

        return content;
    }

    /// <summary>
    /// Associates first so the control's events are hooked, then reruns highlighting against the
    /// new text.
    /// </summary>
    private static void SourceChanged(DependencyObject control, DependencyPropertyChangedEventArgs e)
    {
        AssociateObjectIfNecessary(control);
        Reselect(control);
    }

    /// <summary>
    /// Attached overrides win; otherwise the read-only defaults registered on this class are used.
    /// </summary>
    internal static (Brush highlight, Brush foreground) GetBrushes(DependencyObject contentElement)
    {
        var highlight = GetHighlight(contentElement) ?? GetDefaultHighlight(contentElement);
        var foreground = (GetForeground(contentElement) ?? GetDefaultForeground(contentElement));
        return (highlight, foreground);
    }

    /// <summary>
    /// The empty change args only serve to reuse SelectText, which never reads them.
    /// </summary>
    private static void Reselect(DependencyObject obj)
    {
        if(obj is Run || obj is Paragraph || obj is TextBlock)
        {
            SelectText(obj, new DependencyPropertyChangedEventArgs());
        }
    }

    /// <summary>
    /// Each accessor associates the object first, so reading or setting any attached property is
    /// enough to hook up the event handlers.
    /// </summary>
    public static string GetSelection(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (string)obj.GetValue(SelectionProperty);
    }

    public static void SetSelection(DependencyObject obj, string value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(SelectionProperty, value);
    }

    public static string GetText(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (string)obj.GetValue(TextProperty);
    }

    public static void SetText(DependencyObject obj, string value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(TextProperty, value);
    }

    public static Brush GetHighlight(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (Brush)obj.GetValue(HighlightProperty);
    }

    public static Brush GetDefaultHighlight(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (Brush)obj.GetValue(DefaultHighlightProperty);
    }

    public Brush DefaultHighlight => (Brush)GetValue(DefaultHighlightProperty);

    public static void SetHighlight(DependencyObject obj, Brush value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(HighlightProperty, value);
    }

    public static Brush GetForeground(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (Brush)obj.GetValue(ForegroundProperty);
    }

    public static Brush GetDefaultForeground(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (Brush)obj.GetValue(DefaultForegroundProperty);
    }

    public Brush DefaultForeground => (Brush)GetValue(DefaultForegroundProperty);

    public static void SetForeground(DependencyObject obj, Brush value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(ForegroundProperty, value);
    }

    public static bool GetIsActive(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (bool)obj.GetValue(IsActiveProperty);
    }

    public static void SetIsActive(DependencyObject obj, bool value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(IsActiveProperty, value);
    }

    public static bool GetScrollToFirstHighlight(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (bool)obj.GetValue(ScrollToFirstHighlightProperty);
    }

    public static void SetScrollToFirstHighlight(DependencyObject obj, bool value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(ScrollToFirstHighlightProperty, value);
    }

    public static bool GetShowPlaceholderTextWhenSelectionIsFound(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (bool)obj.GetValue(ShowPlaceholderTextWhenSelectionIsFoundProperty);
    }

    public static void SetShowPlaceholderTextWhenSelectionIsFound(DependencyObject obj, bool value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(ShowPlaceholderTextWhenSelectionIsFoundProperty, value);
    }

    public static string GetPlaceHolderText(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (string)obj.GetValue(PlaceHolderTextProperty);
    }

    public static void SetPlaceHolderText(DependencyObject obj, string value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(PlaceHolderTextProperty, value);
    }

    public static bool GetIsSelectionFound(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (bool)obj.GetValue(IsSelectionFoundProperty);
    }

    public static void SetIsSelectionFound(DependencyObject obj, bool value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(IsSelectionFoundProperty, value);
    }

    public static int GetMinimumSelectionLength(DependencyObject obj)
    {
        AssociateObjectIfNecessary(obj);
        return (int)obj.GetValue(MinimumSelectionLengthProperty);
    }

    public static void SetMinimumSelectionLength(DependencyObject obj, int value)
    {
        AssociateObjectIfNecessary(obj);
        obj.SetValue(MinimumSelectionLengthProperty, value);
    }

    /// <summary>
    /// Builds the Unloaded handler. It detaches itself and clears IsAssociated so the next accessor
    /// call subscribes again. It then aborts any queued highlight pass, reporting an Abort failure
    /// instead of throwing, and finally detaches the data-context and binding handlers passed in as
    /// actions.
    /// </summary>
    private static RoutedEventHandler CreateUnloadedHandler(DependencyObject dp, Action unsubscribeSelf,
        Action unsubscribeDataContextChanged, Action unsubscribeSourceUpdated)
    {
        return (_, _) =>
        {
            // Unsubscribe self to avoid memory leak
            unsubscribeSelf();

            // Allow re-association when reloaded
            dp.SetValue(IsAssociatedProperty, false);

            // Cancel pending operations
            if (DispatcherOperations.TryGetValue(dp, out var operation))
            {
                try
                {
                    operation.Abort();
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, false);
                }

                DispatcherOperations.Remove(dp);
            }

            unsubscribeDataContextChanged();
            unsubscribeSourceUpdated();
        };
    }

    /// <summary>
    /// Runs on every accessor call but subscribes only once per load. A TextBlock is hooked as a
    /// FrameworkElement and a Paragraph as a FrameworkContentElement, and other types are ignored.
    /// The flag is set before subscribing, so later calls return at the first check.
    /// </summary>
    private static void AssociateObjectIfNecessary(DependencyObject dp)
    {
        if ( ! _globalActivation || (bool)dp.GetValue(IsAssociatedProperty))
            return;

        if (dp is not TextBlock && dp is not Paragraph)
            return;

        dp.SetValue(IsAssociatedProperty, true);

        // Unsubscribe SourceUpdated and DataContextChange event handlers to avoid memory leaks
        // Unsubscribe useless event listeners as they are useless when detached from the control
        if (dp is FrameworkElement ctrl)
        {
            ctrl.SourceUpdated += AssociatedControl_SourceUpdated;
            ctrl.DataContextChanged += AssociatedControl_DataContextChanged;

            // ReSharper disable once AccessToModifiedClosure - closure is used to remove itself from event when called once
            RoutedEventHandler? unloadedHandler = null;
            // The variable is declared beforehand so the removal lambda can refer to the handler
            // it ends up holding.
            unloadedHandler = CreateUnloadedHandler(ctrl,
                () => ctrl.Unloaded -= unloadedHandler!,
                () => ctrl.DataContextChanged -= AssociatedControl_DataContextChanged,
                () => ctrl.SourceUpdated -= AssociatedControl_SourceUpdated);

            ctrl.Unloaded += unloadedHandler;
        }
        else if (dp is FrameworkContentElement contentCtrl)
        {
            contentCtrl.SourceUpdated += AssociatedControl_SourceUpdated;
            contentCtrl.DataContextChanged += AssociatedControl_DataContextChanged;

            // ReSharper disable once AccessToModifiedClosure - closure is used to remove itself from event when called once
            RoutedEventHandler? unloadedHandler = null;
            unloadedHandler = CreateUnloadedHandler(contentCtrl,
                () => contentCtrl.Unloaded -= unloadedHandler!,
                () => contentCtrl.DataContextChanged -= AssociatedControl_DataContextChanged,
                () => contentCtrl.SourceUpdated -= AssociatedControl_SourceUpdated);

            contentCtrl.Unloaded += unloadedHandler;
        }
    }

    /// <summary>
    /// Reruns highlighting so the inlines follow newly bound values.
    /// </summary>
    private static void AssociatedControl_SourceUpdated(object sender, DataTransferEventArgs e)
    {
        if (sender is Paragraph || sender is TextBlock)
        {
            Reselect((DependencyObject)sender);
        }
    }

    private static void AssociatedControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is Paragraph || sender is TextBlock)
        {
            Reselect((DependencyObject)sender);
        }
    }

    /// <summary>
    /// Only affects later calls; controls already associated keep their handlers, and existing
    /// highlights stay until the next refresh.
    /// </summary>
    public static void SetGlobalActivation(bool active) => _globalActivation = active;
}
