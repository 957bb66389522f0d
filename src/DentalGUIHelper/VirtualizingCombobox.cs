using DentalConfig;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalGUIHelper
{
	/// <summary>
	/// ComboBox with virtualization
	/// </summary>
	public class VirtualizingComboBox : ComboBox, INotifyPropertyChanged
    {
        #region CalculatePopupEntriesWidth
        //based on Monitoring the entries width for Popup resizing
        /// <summary>
        /// Defines how the width of the popup is set
        /// </summary>
        public enum PopupWidthModeEnum
        {
            /// <summary>
            /// Uses the dropdown width of this control. The dropdown width is by default the width of
            /// the control cell. If <see cref="VirtualizingComboBox.PopupEntriesWidth"/> is larger than
            /// the control cell then this width is used.
            /// </summary>
            FixedWidthBasedOnLongestItemString,
			/// <summary>
			/// The width of the popup is set dynamically based on the actual <see cref="UIElement.DesiredSize"/>
			/// of the generated item containers.
			/// <para/>
			/// Which means this might lead to a grown popup.
            /// </summary>
            DynamicallyGrowingBasedOnDesiredSize,
            /// <summary>
            /// Disables the dynamic PopupEntries width calculation. Just the same of a <see cref="ComboBox"/>
			/// </summary>
            Disabled,

        } // end of enum PopupWidthModeEnum


		/// <summary>
		/// The default mode estimates the popup width from the item text on the first drop-down.
		/// </summary>
		public static DependencyProperty PopupWidthModeProperty = DependencyProperty.Register(
			name: nameof(PopupWidthMode),
			propertyType: typeof(PopupWidthModeEnum),
			ownerType: typeof(VirtualizingComboBox),
			typeMetadata: new PropertyMetadata(PopupWidthModeEnum.FixedWidthBasedOnLongestItemString));

		public PopupWidthModeEnum PopupWidthMode
		{
			get => (PopupWidthModeEnum)(GetValue(PopupWidthModeProperty));
			set => SetValue(PopupWidthModeProperty, value);
		}


		public VirtualizingComboBox()
        {
            // ItemsPanel needs a template, so the panel comes from a factory. Every panel it
            // creates binds MinWidth to PopupEntriesWidth, so the popup is never narrower than the
            // computed width.
            var itemPanelFactory = new FrameworkElementFactory(typeof(VirtualizingStackPanel))
            {
                Name = "VirtualizingComboBox_Panel"
            };
            // make possible to virtualize the combobox when GroupStyle is applied
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(this, true);

            // We will use our own panel to expose the TextBlock size
            // that it is required by the Popup.
            var widthBinding = new Binding(nameof(PopupEntriesWidth));
            // PopupEntriesWidth is a plain property on this control. The binding needs this
            // explicit source and only sees updates through PropertyChanged.
            widthBinding.Source = this;
            itemPanelFactory.SetBinding(VirtualizingStackPanel.MinWidthProperty, widthBinding);

            // This template has a virtualized panel
            base.ItemsPanel = new ItemsPanelTemplate(itemPanelFactory);
            // we need to hook now because we want to measure the maximum size of the items
            // whenever they became available.
            this.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

            //walk the visual tree
            VisualTreeConfigurator.Walk(this);
        }



        // We measure the size of the items to decide the width of the Popup.
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Only the growing mode measures realized containers. The fixed mode works from item
            // text instead.
            if (this.PopupWidthMode != PopupWidthModeEnum.DynamicallyGrowingBasedOnDesiredSize)
                return;
            // Because we use containers recycling we only need to measure them after
            // all the possible items has been realized.
            if (this.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return;

            // Starting from the current width means this mode only ever widens the popup.
            double value = this.PopupEntriesWidth;
            // Under virtualization, ContainerFromItem gives no container for items not yet
            // realized, so only realized items count toward the width.
            EstimateWidth(this.ItemContainerGenerator.Items, ref value);

            // check if calculated value is the greater one

            if (value > (this.PopupEntriesWidth))
            {
                this.PopupEntriesWidth = value;
            }
        }

        /// <summary>
        /// Items might be grouped <see cref="CollectionViewGroup"/> 
        /// therefore we need to iterate through all child elements of the CollectionViewGroup
        /// </summary>
        /// <param name="items"></param>
        /// <param name="maxWidth"></param>
        private void EstimateWidth(IEnumerable<object> items, ref double maxWidth)
        {

            if (items == null)
            {
                return;
            }

            foreach (object item in items)
            {
                // Do not try to find the container of a group node.
                // Go deeper and try to find it in its items.
                if (item is CollectionViewGroup group)
                {
                    // Groups nested at any depth are walked down to their leaf items.
                    this.EstimateWidth(@group.Items, ref maxWidth);
                }
                else
                {
                    ComboBoxItem containerItem = this.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                    if (containerItem != null)
                    {
                        // Infinite space gives the unclipped content width.
                        containerItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));


                        if (containerItem.DesiredSize.Width > maxWidth)
                        {
                            maxWidth = containerItem.DesiredSize.Width;
                        }
                    }
                }
            }
        }

        // Getting the size of the items only when the popup is about to be showed.
        protected override void OnDropDownOpened(EventArgs e)
        {
            if (this.PopupWidthMode == PopupWidthModeEnum.FixedWidthBasedOnLongestItemString
                && this._popupEntriesWidth <= 0.0) // do not call CalculateMaxEntriesWidth every time the combobox gets called; only do that if there is no value yet
            {
                // The width is never set below the control's own width. Later item changes are
                // handled in OnItemsChanged.
                double maxEntriesWidth = CalculateMaxEntriesWidth((from object item in this.Items select item));
                PopupEntriesWidth = Math.Max(maxEntriesWidth, this.ActualWidth);


            }
        
            base.OnDropDownOpened(e);
        }
        #region PopupEntriesWidth
        private double _popupEntriesWidth = 0.0;
		public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Gets or sets the calculated value of longest text of all entries.
        /// The value of this property is used to set the width of the dropdown popup for the combobox.
        /// </summary>
        public double PopupEntriesWidth
        {
            get { return _popupEntriesWidth; }
            set
            {
                // Raising only on a real change avoids needless binding updates.
                if (_popupEntriesWidth != value)
                {
                    _popupEntriesWidth = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Estimates the widest entry from glyph advance widths of the font family at the current
        /// FontSize, using each entry's ToString(). It uses normal weight and style, and ignores
        /// DisplayMemberPath and item templates. Even with no entries or no usable glyph typeface
        /// it returns the padding of 30.
        /// </summary>
        private double CalculateMaxEntriesWidth(IEnumerable<object> entries)
        {
            double maxEntriesWidth = 0.0;

            var typeFace = new Typeface(FontFamily.Source);
            // adding up GlyphTypeFace.AdvanceWidths values



            if (typeFace.TryGetGlyphTypeface(out GlyphTypeface glyphTypeFace))
            {
                // Cache for one call, so repeated characters are looked up only once.
                Dictionary<char, double> advancedWidthsByCharacterCode = new Dictionary<char, double>();
                double fontSize = base.FontSize;

                double measure(string message)
                {
                    double widthSum = 0.0;

                    char[] chars = message.ToCharArray();
                    foreach (char character in chars)
                    {
                        if (advancedWidthsByCharacterCode.ContainsKey(character))
                        {
                            widthSum += advancedWidthsByCharacterCode[character];
                            continue;
                        }
                        else
                        {
                            ushort glyphIndex;

                            if (glyphTypeFace.CharacterToGlyphMap.TryGetValue(character, out glyphIndex))
                            {

                                if (glyphTypeFace.AdvanceWidths.TryGetValue(glyphIndex, out double advancedWidth))
                                {
                                    // store the character and its width
                                    advancedWidthsByCharacterCode[character] = advancedWidth;
                                    widthSum += (advancedWidth);
                                    continue;
                                }
                            }
                        }

                        // no width information available for this character
                        advancedWidthsByCharacterCode[character] = 1;
						widthSum += 1;
                        continue;
                    }

                    // Advance widths are fractions of an em. Example: widths 0.6 and 0.55 at
                    // FontSize 12 give 1.15 × 12 = 13.8.
                    return widthSum * fontSize;
                };

                foreach (var entry in entries)
                {
		
                    string entryStr = entry.ToString();
                    double entryWidth = 0;
                    entryWidth = measure(entryStr);

					if (entryWidth > maxEntriesWidth)
                    {
                        maxEntriesWidth = entryWidth;
                    }
				}
			}
            maxEntriesWidth += 30; // Add just for safety    
            return maxEntriesWidth;
        }

       

        #endregion

        /// <summary>
        /// Calculate the maximum size of items directly when they are added.
        /// If the control is still closed we don't need to do the calculation and if this
        /// is the first item added there is nothing to compare to.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            if (this.PopupWidthMode != PopupWidthModeEnum.FixedWidthBasedOnLongestItemString)
            {
                return;
            }

            // Before the first drop-down the width is 0 and nothing is computed. The first open
            // does the full pass.
            if (_popupEntriesWidth > 0.0)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // On Add, only the new items are measured and the larger width is kept, so
                    // adding never narrows the popup.
                    double maxEntriesWidth = CalculateMaxEntriesWidth((from object item in e.NewItems select item));
                    maxEntriesWidth = Math.Max(maxEntriesWidth, _popupEntriesWidth);
                    PopupEntriesWidth = Math.Max(maxEntriesWidth, this.ActualWidth);
                }

                if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    // we just need to recalculate the maximum size if an item is remove/replaced.
                    var entriesExceptRemoved = (from object item in this.Items select item);

                    // Remove and Replace remeasure every current item, so the width can shrink,
                    // but never below ActualWidth.
                    double textWidth = CalculateMaxEntriesWidth(entriesExceptRemoved);
                    PopupEntriesWidth = Math.Max(textWidth, this.ActualWidth);

                }

                // A Reset that leaves items keeps the width. Only an empty list goes back to 0, so
                // the next open measures again.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    //reset the given value
                    // because there are no entries
                    if (this.Items.Count == 0)
                        PopupEntriesWidth = 0;
                }

            }
        }

        /// <summary>
        /// CallerMemberName supplies "PopupEntriesWidth" when this is called from that setter.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
		#endregion
	}
}
