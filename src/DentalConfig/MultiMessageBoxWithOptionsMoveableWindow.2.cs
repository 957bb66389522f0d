/*
 * Variant of the multi-choice options window that the user can drag by pressing the left mouse
 * button anywhere on it. Each constructor that calls a base constructor directly then runs
 * UpdateGuiStyle. That method wraps mainBorder in a themed GroupBox capped at 600 wide, lets the
 * window height follow the content, and hides the top row, bottom row and fallback background. It
 * also forces the window back to Normal state once loaded. Constructors taking a MessageBoxImage
 * convert it to an icon keyword and chain to the others.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalConfig
{
	public class MultiMessageBoxWithOptionsMoveableWindow<T> : MultiMessageBoxWithOptionsWindow<T>
	{
		public MultiMessageBoxWithOptionsMoveableWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings)
			: base(description, selectionKeywords, optionSettings)
		{
			UpdateGuiStyle();
		}

		public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings)
			: base(title, description, iconKeyword, selectionKeywords, optionSettings)
		{
			UpdateGuiStyle();
		}

		public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon)
			: this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selectionKeywords, optionSettings)
		{
		}

		public MultiMessageBoxWithOptionsMoveableWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon)
			: this((string)null, description, selectionKeywords, optionSettings, icon)
		{
		}

		public MultiMessageBoxWithOptionsMoveableWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null)
				: base(title, description, iconKeyword, selectionKeywords, optionSettings, boolCheckboxes)
		{
			UpdateGuiStyle();
		}



		void UpdateGuiStyle()
		{
			// Runs on every Loaded event, so a window that starts minimized or maximized is shown
			// at normal size.
			Loaded += delegate (System.Object e, System.Windows.RoutedEventArgs o)
			{ 
			   this.WindowState = System.Windows.WindowState.Normal;
			};

			// Removing the grid's height limits lets SizeToContent.Height grow or shrink the
			// window with the description text.
			ContentGrid.ClearValue(Grid.MaxHeightProperty);
			ContentGrid.ClearValue(Grid.MinHeightProperty);

			GroupBox gb = new GroupBox();
			gb.Style = TryFindResource("NoHeaderItemGroupBox") as System.Windows.Style;
			gb.Background = TryFindResource("Background1Brush") as System.Windows.Media.SolidColorBrush;
			gb.Content = mainBorder;
			gb.Margin = new Thickness(0);
			gb.Padding = new System.Windows.Thickness(0);
			gb.MaxWidth = 600;
			gb.UseLayoutRounding = true;
			this.ClearValue(Window.ContentProperty);
			this.Content = gb;
			// Keeps the window itself within the same 600-unit width as the group box.
			this.MaxWidth = gb.MaxWidth;
			SizeToContent = System.Windows.SizeToContent.Height;
			this.noSkinFallbackBackground.Visibility = System.Windows.Visibility.Collapsed;
			this.topRow.Visibility= System.Windows.Visibility.Collapsed;
			this.bottomRow.Visibility = System.Windows.Visibility.Collapsed;
		}


		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// DragMove is called only for presses that reach this override.
			DragMove();
		}



		/// <summary>
		/// Reported as movable for every instance of this class.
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
