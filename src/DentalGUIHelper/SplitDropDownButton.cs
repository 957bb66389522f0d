/*
 * A DropDownButton whose template also holds a separate left button. Clicking that button closes
 * the inherited popup if it is open and raises this control's own bubbling Click event, while the
 * rest keeps the base drop-down behaviour. The static constructor points DefaultStyleKey at this
 * type so that its own theme style is used, and the enable, tooltip and visibility properties are
 * there for that style to bind to.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
	[TemplatePart(Name = LeftButtonPartName, Type = typeof(ButtonBase))]
	public class SplitDropDownButton : DropDownButton
	{
		public const string LeftButtonPartName = "PART_LeftButton";

		/// <summary>
		/// Null until OnApplyTemplate finds PART_LeftButton as a ButtonBase, and it stays null if
		/// the template lacks one.
		/// </summary>
		private ButtonBase? _leftButton;

		public static readonly DependencyProperty IsLeftEnabledProperty =
			DependencyProperty.Register(nameof(IsLeftEnabled), typeof(bool), typeof(SplitDropDownButton), new PropertyMetadata(true));

		public static readonly DependencyProperty LeftToolTipProperty =
			DependencyProperty.Register(nameof(LeftToolTip), typeof(object), typeof(SplitDropDownButton), new PropertyMetadata(null));

		public static readonly DependencyProperty IsRightEnabledProperty =
			DependencyProperty.Register(nameof(IsRightEnabled), typeof(bool), typeof(SplitDropDownButton), new PropertyMetadata(true));
        
		public static readonly DependencyProperty IsRightButtonVisibleProperty =
            DependencyProperty.Register("IsRightButtonVisible", typeof(bool),
				typeof(DropDownButton), new PropertyMetadata(true));
        

        public static readonly RoutedEvent ClickEvent =
			EventManager.RegisterRoutedEvent(nameof(Click), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitDropDownButton));

		public bool IsLeftEnabled
		{
			get => (bool)GetValue(IsLeftEnabledProperty);
			set => SetValue(IsLeftEnabledProperty, value);
		}

		public object LeftToolTip
		{
			get => GetValue(LeftToolTipProperty);
			set => SetValue(LeftToolTipProperty, value);
		}

		public bool IsRightEnabled
		{
			get => (bool)GetValue(IsRightEnabledProperty);
			set => SetValue(IsRightEnabledProperty, value);
		}
        public bool IsRightButtonVisible
        {
            get { return (bool)GetValue(IsRightButtonVisibleProperty); }
            set { SetValue(IsRightButtonVisibleProperty, value); }
        }
        

        public event RoutedEventHandler Click
		{
			add
			{
                AddHandler(ClickEvent, value);
			}

			remove
			{
                RemoveHandler(ClickEvent, value);
			}
		}

		static SplitDropDownButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitDropDownButton), new FrameworkPropertyMetadata(typeof(SplitDropDownButton)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_leftButton = GetTemplateChild(LeftButtonPartName) as ButtonBase;
			if (_leftButton != null)
			{
				
				// Removing before adding keeps a repeated template application from attaching the
				// handler twice to the same button.
				_leftButton.Click -= LeftButton_Click;
				_leftButton.Click += LeftButton_Click;
			}
		}

		private void LeftButton_Click(object sender, RoutedEventArgs e)
		{
			// _popup comes from DropDownButton; a left click closes an open drop-down before the
			// click is reported.
			if (_popup?.IsOpen == true)
			{
                _popup.IsOpen = false;
			}
					
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            // Marking the inner click handled stops it bubbling further, so listeners see only the
            // ClickEvent with this control as its source.
            e.Handled = true;
        }
	}


}
