/*
 * A base user control that exposes hot-key button settings as dependency properties, so derived
 * views and bindings can set them. The settings are a list of Hotkey entries, a custom content
 * object with a title, whether the button is enabled, and whether its popup can be moved.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
	public class UserControlWithIHotKeysButtonHost : UserControl, IHotKeysButtonHost
	{
		public UserControlWithIHotKeysButtonHost()
		{
			// The registered default for HotKeys is null. Assigning a new list here gives each
			// instance its own list instead of one shared default instance.
			HotKeys = new List<Hotkey>();
		}

		public static readonly DependencyProperty HotKeysButtonCustomContentTitleProperty = DependencyProperty.Register("HotKeysButtonCustomContentTitle", typeof(string), typeof(UserControlWithIHotKeysButtonHost), new PropertyMetadata(""));
		public string HotKeysButtonCustomContentTitle
		{
			get => (string)GetValue(HotKeysButtonCustomContentTitleProperty);
			set => SetValue(HotKeysButtonCustomContentTitleProperty, value);
		}

		public static readonly DependencyProperty HotKeysButtonCustomContentProperty = DependencyProperty.Register("HotKeysButtonCustomContent", typeof(object), typeof(UserControlWithIHotKeysButtonHost), new PropertyMetadata(null));
		public object HotKeysButtonCustomContent
		{
			get => GetValue(HotKeysButtonCustomContentProperty);
			set => SetValue(HotKeysButtonCustomContentProperty, value);
		}


		/// <summary>
		/// Replacing the whole list raises a property change for bindings, but adding to or
		/// removing from the existing list in place does not.
		/// </summary>
		public static readonly DependencyProperty HotKeysProperty = DependencyProperty.Register("HotKeys", typeof(List<Hotkey>), typeof(UserControlWithIHotKeysButtonHost), new PropertyMetadata(null));
		public List<Hotkey> HotKeys
		{
			get => (List<Hotkey>)GetValue(HotKeysProperty);
			set => SetValue(HotKeysProperty, value);
		}

		/// <summary>
		/// The button is enabled by default. HotKeysPopupMovable defaults to false, and the custom
		/// content title defaults to an empty string.
		/// </summary>
		public static readonly DependencyProperty HotKeysButtonEnabledProperty = DependencyProperty.Register("HotKeysButtonEnabled", typeof(bool), typeof(UserControlWithIHotKeysButtonHost), new PropertyMetadata(true));
		public bool HotKeysButtonEnabled
		{
			get => (bool)GetValue(HotKeysButtonEnabledProperty);
			set => SetValue(HotKeysButtonEnabledProperty, value);
		}

		public static readonly DependencyProperty HotKeysPopupMovableProperty = DependencyProperty.Register("HotKeysPopupMovable", typeof(bool), typeof(UserControlWithIHotKeysButtonHost), new PropertyMetadata(false));
		public bool HotKeysPopupMovable
		{
			get => (bool)GetValue(HotKeysPopupMovableProperty);
			set => SetValue(HotKeysPopupMovableProperty, value);
		}
        
    }
}
