/*
 * Applies the pixel shader RecolorEffectShader.ps to its input. The shader is loaded as a pack
 * resource from this assembly's Effects folder, and the Foreground color goes to shader constant
 * register 0.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public class RecolorEffect : ShaderEffect
    {
        public static Uri MakePackUri(string relativeFile)
        {
            // The assembly's short name is the part before the first comma, e.g. "Foo, Version=…"
            // gives "Foo".
            string a = typeof(RecolorEffect).Assembly.ToString().Split(',')[0];
            return new Uri("pack://application:,,,/" + a + ";component/Effects/" + relativeFile);
        }

        private PixelShader _pixelShader = new PixelShader() { UriSource = MakePackUri("RecolorEffectShader.ps") };

        public RecolorEffect()
        {
            PixelShader = _pixelShader;

            // Pushes the initial values, including the Black default for Foreground, to the shader
            // before any property is set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ForegroundProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        /// <summary>
        /// Sampler register 0. When left unset, WPF supplies the rendered content of the element
        /// the effect is applied to.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(RecolorEffect), 0);

        public Color Foreground
        {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }
        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Color), typeof(RecolorEffect),
            new UIPropertyMetadata(Colors.Black, PixelShaderConstantCallback(0)));
    }
}
