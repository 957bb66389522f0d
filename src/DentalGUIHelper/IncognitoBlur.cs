/*
 * Attached property that blurs a UI element while Active is true and puts back its previous Effect
 * when Active turns false. The replaced Effect is kept in a private attached property on the same
 * element between the two changes.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace DentalGUIHelper
{
    public class IncognitoBlur : DependencyObject
    {
        private static readonly DependencyProperty OldEffectProperty =
            DependencyProperty.RegisterAttached("OldEffect", typeof(Effect), typeof(IncognitoBlur), new FrameworkPropertyMetadata(default(Effect)));

        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(IncognitoBlur), new FrameworkPropertyMetadata(false, OnActiveChanged));

        private static Effect GetOldEffect(DependencyObject obj)
        {
            return (Effect) obj.GetValue(OldEffectProperty);
        }

        private static void SetOldEffect(DependencyObject obj, Effect value)
        {
            obj.SetValue(OldEffectProperty, value);
        }

        public static bool GetActive(DependencyObject obj)
        {
            return (bool) obj.GetValue(ActiveProperty);
        }

        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        private static void OnActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Non-UIElement targets and unchanged values are ignored, so the blur is not reapplied
            // over itself and the saved effect is not overwritten by the blur.
            if (!(d is UIElement element) || (bool) e.NewValue == (bool) e.OldValue)
                return;

            if ((bool) e.NewValue)
            {
                // Only a non-null Effect is saved; the blur then takes its place with a fixed
                // radius of 20.
                if (element.Effect != null)
                    SetOldEffect(element, element.Effect);

                element.Effect = new BlurEffect {Radius = 20};
            }
            else
            {
                // A saved effect is restored. Otherwise ClearValue removes the local value, so
                // Effect reverts to whatever a style or the default gives it.
                var oldEffect = GetOldEffect(element);
                if (oldEffect != null)
                {
                    element.Effect = oldEffect;
                }
                else
                {
                    element.ClearValue(UIElement.EffectProperty);
                }
            }
        }
    }
}
