using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
	/// <summary>
	/// Multi selection message box that the user can drag around
	/// </summary>
	public class MultiMessageBoxMoveableWindow : MultiMessageBoxWindow
	{
		#region Constructor

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="selectionKeywords">List of user selection keywords</param>
		public MultiMessageBoxMoveableWindow(string title, string description, List<string> selectionKeywords)
			: base(title, description, selectionKeywords, MessageBoxImage.None)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="selectionKeywords">List of user selection keywords</param>
		/// <param name="icon">Body icon</param>
		public MultiMessageBoxMoveableWindow(string title, string description, List<string> selectionKeywords, MessageBoxImage icon)
			: base(title, description, selectionKeywords, icon)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="selections">List of user selection items</param>
		public MultiMessageBoxMoveableWindow(string title, string description, List<MultiMessageBoxItemData> selections)
			: base(title, description, selections, MessageBoxImage.None)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="selections">List of user selection items</param>
		/// <param name="icon">Body icon</param>
		public MultiMessageBoxMoveableWindow(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon)
			: base(title, description, selections, icon)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="iconKeyword">Keyword for image within MultiMessageBoxImages.xaml or wherever DefaultImageDictionaryPath is set</param>
		/// <param name="selections">List of user selection items</param>
		public MultiMessageBoxMoveableWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections)
			: base(title, description, iconKeyword, selections, null)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="iconKeyword">Keyword for image within MultiMessageBoxImages.xaml or wherever DefaultImageDictionaryPath is set</param>
		/// <param name="selections">List of user selection items</param>
		/// <param name="additionalOptions">Additional options that affect the window position, size, etc.</param>
		public MultiMessageBoxMoveableWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections,
		MultiMessageBox.AdditionalOptions additionalOptions)
			: base(title, description, iconKeyword, selections, additionalOptions)
		{
			UpdateGuiStyle();
		}

		/// <param name="title">Window title</param>
		/// <param name="description">The box message</param>
		/// <param name="iconKeyword">Keyword for image within MultiMessageBoxImages.xaml or wherever DefaultImageDictionaryPath is set</param>
		/// <param name="selections">List of string selection keywords</param>
		/// <param name="additionalOptions">Additional options that affect the window position, size, etc.</param>
		public MultiMessageBoxMoveableWindow(string title, string description, string iconKeyword, List<string> selections,
		MultiMessageBox.AdditionalOptions additionalOptions)
			: base(title, description, iconKeyword, selections, additionalOptions)
		{
			UpdateGuiStyle();
		}

		#endregion

		#region Private Methods

		private void UpdateGuiStyle()
		{
			// For saftey sake, clear then add, just in case the other window was loaded already
			Loaded -= MultiMessageBoxMoveableWindow_Loaded;
			// Removing the handler first means it is attached exactly once, even if this method
			// runs more than once on the same instance.
			Loaded += MultiMessageBoxMoveableWindow_Loaded;

			// IsMoveable is overridden below to always return true, so this branch always runs for
			// this class. It is read while the base constructor's work is already done, so the
			// override is in effect here.
			if (IsMoveable)
			{
				// For saftey sake, clear then add, just in case the other window was loaded already
				ContentRendered -= MultiMessageBoxMoveableWindow_ContentRendered;
				ContentRendered += MultiMessageBoxMoveableWindow_ContentRendered;

				// Set opacity 0 so that when the window resizes (to find its true size) it's not visible.
				Opacity = 0;
			}

			// Remove the height limits of the content grid
			ContentGrid.ClearValue(MaxHeightProperty);
			// Without these limits, the scroller and the screen-height rule alone bound the
			// height.
			ContentGrid.ClearValue(MinHeightProperty);

			// Create GroupBox Container
			GroupBox groupBox1 = new GroupBox();
			groupBox1.Style = TryFindResource("NoHeaderItemGroupBox") as Style;
			groupBox1.Background = TryFindResource("Background1Brush") as SolidColorBrush;
			groupBox1.Content = mainBorder;
			groupBox1.Padding = new Thickness(0);
			groupBox1.Margin = new Thickness(0);
			groupBox1.MaxWidth = 600;//set it to appropiate MaxWidth for the window as needed
			groupBox1.UseLayoutRounding = true;

			// Clean previous content
			this.ClearValue(ContentProperty);
			Content = groupBox1;
			// The window cap mirrors the group box cap of 600. Because of this, SizeToContent can
			// never widen the window past the box.
			MaxWidth = groupBox1.MaxWidth;

			ContentScroller.Margin = new Thickness(0, 24, 0, 0);
			// With both dimensions sized to content, the window grows to the group box. Width
			// stays within the 600 limit; height is later bounded by the scroller limit.
			SizeToContent = SizeToContent.WidthAndHeight;

			#region Hide non neccesaries

			topRow.Visibility = Visibility.Collapsed;
			bottomRow.Visibility = Visibility.Collapsed;


			// The 24-unit top margin leaves room for a title or icon. When neither is present, the
			// margin is removed so no blank strip remains.
			if (string.IsNullOrWhiteSpace(messageTitle.Text) && messageIcon.Source == null)
			{
				ContentScroller.Margin = new Thickness(0);
			}

			#endregion

		}

		private void MultiMessageBoxMoveableWindow_ContentRendered(object sender, EventArgs e)
		{
			// For saftey sake, clear then add, just in case the other window was loaded already
			DpiChanged -= MultiMessageBoxMoveableWindow_DpiChanged;
			// Subscribed only once content has rendered, so a DPI change before the first fit
			// cannot size the scroller early. Removing the handler first keeps it from running
			// twice if ContentRendered fires again.
			DpiChanged += MultiMessageBoxMoveableWindow_DpiChanged;

			// Runs only after the first render, because the scroll limit depends on the measured
			// size of the content. With SizeToContent set, the size is not final before this.
			SolverenMessageBoxWindow.SetScrollViewerMaxHeightForScreen
				(IsMoveable, this, ContentScroller, mainBorder, messageTitle);

			// Clear the 0 opacity since we now know its true size.
			ClearValue(OpacityProperty);
		}

		private void MultiMessageBoxMoveableWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Forces a normal state on load so that a maximized or minimized state cannot override
			// the size-to-content layout.
			WindowState = WindowState.Normal;
		}

		private void MultiMessageBoxMoveableWindow_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			// A DPI change alters the screen height in device pixels, so the scroll limit is
			// worked out again for the new screen.
			SolverenMessageBoxWindow.SetScrollViewerMaxHeightForScreen
				(IsMoveable, this, ContentScroller, mainBorder, messageTitle);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
			// The base handler runs first. DragMove must be called while the left button is held
			// down, which is true inside this handler.
			base.OnMouseLeftButtonDown(e);

			// Allows the user to drag the window much like a WFA.
			DragMove();
		}

		#endregion

		#region Properties

		// Determines if the window is allowed to be moved.
		public override bool IsMoveable
		{
			get { return true; }
		}

		#endregion
	}
}
