/*
 * Feeds a WPF pixel shader, loaded as a resource from this assembly's Effects folder, with the
 * sampled input brush in sampler register 0 and a Foreground color in constant register 0. The
 * constructor assigns the shader and then pushes both current property values to it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DentalGUIHelper
{
    public class RecolorEffect : ShaderEffect
    {
        public static readonly DependencyProperty InputProperty   = RegisterPixelShaderSamplerProperty("Input", typeof(RecolorEffect), 0, SamplingMode.NearestNeighbor);
        /// <summary>
        /// PixelShaderConstantCallback(0) copies each new color into shader constant register 0;
        /// the default is black.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Color),
            typeof(RecolorEffect),
            new UIPropertyMetadata(Colors.Black, PixelShaderConstantCallback(0))
        );

        private readonly PixelShader _pixelShader = new()
        {
            UriSource = MakePackUri("RecolorEffectShader.ps")
        };

        /// <summary>
        /// Generates a Pack URI based on a relative path
        /// </summary>
        /// <param name="relativeFile">The relative path to the file</param>
        /// <returns>A URI based on the relative path of the given file</returns>
        public static Uri MakePackUri(string relativeFile)
        {
            // Split(',')[0] keeps only the text before the first comma of the assembly's display
            // name, which is its simple name, as the pack URI needs.
            var uriString = @"pack://application:,,,/" +
                            typeof(RecolorEffect).Assembly.ToString().Split(',')[0] +
                            ";component/Effects/" + relativeFile;
            return new Uri(uriString);
        }

        public RecolorEffect()
        {
            PixelShader    = _pixelShader;
            // Without these calls the shader would not get the current input and color until each
            // property first changes.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(ForegroundProperty);
        }

        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }

        public Color Foreground
        {
            get => (Color)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }
    }
}
