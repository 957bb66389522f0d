/*
 * Attached Active flag that blurs a UIElement with a BlurEffect of radius 20 and later restores
 * the effect it had before. Turning it on stores a non-null existing Effect in the private
 * OldEffect property. Turning it off puts that stored effect back, or clears Effect when none was
 * stored.
 */
using System.Windows;
using System.Windows.Media.Effects;


namespace DentalGUIHelper
{
    public class IncognitoBlur : DependencyObject
    {
        private static readonly DependencyProperty OldEffectProperty = DependencyProperty.RegisterAttached("OldEffect", typeof(Effect), typeof(IncognitoBlur), new FrameworkPropertyMetadata(null));

        private static Effect GetOldEffect(DependencyObject obj)
        {
            return (Effect)obj.GetValue(OldEffectProperty);
        }

        private static void SetOldEffect(DependencyObject obj, Effect value)
        {
            obj.SetValue(OldEffectProperty, value);
        }


        // Using a DependencyProperty as the backing store for Active.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(IncognitoBlur), new FrameworkPropertyMetadata(false, OnActiveChanged));

        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }

        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        private static void OnActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing happens for objects that are not UIElements or when the value did not
            // change.
            if (!(d is UIElement element) || (bool)e.NewValue == (bool)e.OldValue) return;

            if ((bool)e.NewValue)
            {
                if (element.Effect != null)
                    SetOldEffect(element, element.Effect);

                // The blur takes the place of any existing effect, because an element holds a
                // single Effect.
                element.Effect = new BlurEffect()
                {
                    Radius = 20,
                };
            }
            else
            {
                var oldVal = GetOldEffect(element);
                if (oldVal != null)
                    element.Effect = oldVal;
                else
                    element.ClearValue(UIElement.EffectProperty);
            }
        }
    }
}
