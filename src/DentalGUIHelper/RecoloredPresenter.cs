/*
 * Content control that adds a Fill brush dependency property, null by default, which styles,
 * templates or bindings can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace DentalGUIHelper
{

    public class RecoloredPresenter : ContentControl
    {
        #region Fill (DependencyProperty)
        public Brush Fill
        {
            get { return (Brush)(GetValue(FillProperty)); }

            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// Registered without a change callback, so setting Fill only stores the value.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill", typeof(Brush), typeof(RecoloredPresenter), new PropertyMetadata(null)
        );
        #endregion
    }
}
