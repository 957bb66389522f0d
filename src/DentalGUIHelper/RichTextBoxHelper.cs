/*
 * Attached property that binds a FlowDocument two-way to a RichTextBox. When the value changes,
 * the callback installs the document, or a new empty one, into the box and ties its page width to
 * the box width. It also hooks TextChanged to write the box's document back into the property.
 * SetBindableDocument lists the element's Tag Guid in a shared list while it writes, so the
 * callback ignores writes that come from the box itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace DentalGUIHelper
{
    public class RichTextBoxHelper : DependencyObject
    {
        public static FlowDocument GetBindableDocument(DependencyObject obj)
        {
            return (FlowDocument)obj.GetValue(BindableDocumentProperty);
        }
        public static void SetBindableDocument(DependencyObject obj, FlowDocument value)
        {
            var frm = (FrameworkElement)obj;
            // The Tag serves as a per-element key and is expected to hold a Guid; a missing Tag or
            // Guid.Empty is replaced by a new Guid.
            if (frm.Tag == null || (Guid)frm.Tag == Guid.Empty)
                frm.Tag = Guid.NewGuid();
            // Add, write, then remove: during SetValue the change callback finds this Guid and
            // returns early, so writing back the box's own document does not reassign Document or
            // repeat the setup.
            _recursionProtection.Add((Guid)frm.Tag);
            obj.SetValue(BindableDocumentProperty, value);
            _recursionProtection.Remove((Guid)frm.Tag);
        }
        public static readonly DependencyProperty BindableDocumentProperty =
            DependencyProperty.RegisterAttached("BindableDocument", typeof(FlowDocument), typeof(RichTextBoxHelper),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender,
                (DependencyObject obj, DependencyPropertyChangedEventArgs e) =>
                {
                    var richTextBox = (RichTextBox)obj;
                    // A box whose Tag is null is never in the list, so every change reaches the
                    // setup below.
                    if (richTextBox.Tag != null && _recursionProtection.Contains((Guid)richTextBox.Tag))
                        return;
                    try
                    {
                        var doc = GetBindableDocument(richTextBox);
                        // A null bound value still leaves the box with a document.
                        if (doc == null)
                            doc = new FlowDocument();
                        richTextBox.Document = doc;
                        BindFlowDocumentSizeToRichTextBox(richTextBox);
                    }
                    catch (Exception)
                    {
                        // Any exception while reading or assigning the document falls back to a
                        // new empty document with the same width binding.
                        richTextBox.Document = new FlowDocument();
                        BindFlowDocumentSizeToRichTextBox(richTextBox);
                    }
                    // On each edit the box's current document is pushed back through
                    // SetBindableDocument, so the binding source sees the user's changes.
                    richTextBox.TextChanged += delegate (object sender, TextChangedEventArgs args)
                    {
                        RichTextBox changedTextBox = sender as RichTextBox;
                        if (changedTextBox != null && changedTextBox.Document != null)
                            SetBindableDocument(richTextBox, changedTextBox.Document);
                    };
                }));

        private static void BindFlowDocumentSizeToRichTextBox(RichTextBox richTextBox)
        {
            // Does nothing without a box or a document.
            if (richTextBox == null || richTextBox.Document == null) return;

            // Create the binding from the bound property to the richtextbox
            Binding binding = new Binding("ActualWidth");

            // From the richtextbox
            binding.Source = richTextBox;

            // To the PageWidth of its contents
            binding.Mode = BindingMode.OneWay;

            // With no conversions, just copy the binding to the property
            richTextBox.Document.SetBinding(FlowDocument.PageWidthProperty, binding);
        }
        /// <summary>
        /// Shared by all boxes; it holds the Guids of elements whose write-back is in progress.
        /// </summary>
        private static List<Guid> _recursionProtection = new List<Guid>();
    }
}
