using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
	/// <summary>
	/// A button whose ContextMenu is its drop-down. In Dropdown mode every click opens the menu; in
	/// Split mode a click on the drop-down part of its template (PART_Dropdown) opens it and any other
	/// click acts as a button; in Button mode it is a plain button.
	/// </summary>
	[TemplatePart(Name = DropdownPartName, Type = typeof(UIElement))]
	public class SplitButton : Button
	{
		public const string DropdownPartName = "PART_Dropdown";

		public static readonly DependencyProperty ModeProperty =
			DependencyProperty.Register(nameof(Mode), typeof(SplitButtonMode), typeof(SplitButton), new PropertyMetadata(SplitButtonMode.Split));

		private UIElement _dropdownPart;

		public SplitButtonMode Mode
		{
			get => (SplitButtonMode)GetValue(ModeProperty);
			set => SetValue(ModeProperty, value);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_dropdownPart = GetTemplateChild(DropdownPartName) as UIElement;
		}

		protected override void OnClick()
		{
			if (Mode == SplitButtonMode.Dropdown || (Mode == SplitButtonMode.Split && _dropdownPart != null && _dropdownPart.IsMouseOver))
			{
				OpenDropdown();
				return;
			}
			base.OnClick();
		}

		private void OpenDropdown()
		{
			if (ContextMenu == null)
			{
				return;
			}
			ContextMenu.PlacementTarget = this;
			ContextMenu.Placement = PlacementMode.Bottom;
			ContextMenu.IsOpen = true;
		}
	}
}
