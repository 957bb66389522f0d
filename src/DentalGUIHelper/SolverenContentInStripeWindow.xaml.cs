/*
 * Hosts a given UIElement in a window and, once the native window exists, chooses between an
 * overlay bound to the owner and a maximized window, depending on ApplicationSettings and on the
 * owner's state.
 */
using System;
using System.Windows;
using DentalConfig;
using DentalConfig.Behavior;
using static DentalConfig.ConfigBase;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaktionslogik für SolverenContentInStripeWindow.xaml
    /// </summary>
    public partial class SolverenContentInStripeWindow : Window, IModalOverlayWindow
    {
        public SolverenContentInStripeWindow()
        {
            InitializeComponent();
            // SourceInitialized is raised when the window's native handle has been created, so the
            // choice of window state is made at that point.
            this.SourceInitialized += SolverenMessageBoxWindow_Initialized;
        }

        public SolverenContentInStripeWindow(UIElement content) : this()
        {
            if (content == null) throw new ArgumentNullException();
            contentContainer.Children.Add(content);
        }

        private void SolverenMessageBoxWindow_Initialized(object sender, EventArgs e)
        {
            // When only the software is to be blocked, an owner that exists and is not minimized
            // gets the modal overlay; without such an owner the window is maximized with
            // MaximizeBehavior attached.
            if (ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
            {
                if (this.Owner != null && this.Owner.WindowState != WindowState.Minimized)
                {
                    ModalOverlayWindowBehavior.SetIsAttached(this, true);
                }
                else
                {
                    MaximizeBehavior.Attach(this);
                    this.WindowState = WindowState.Maximized;
                }
            }
            else
            {
                // Otherwise the window is simply maximized.
                this.WindowState = WindowState.Maximized;
            }
            VisualTreeConfigurator.Walk(this);
        }

        public virtual void CloseFromOutsideCodeBehind(object useThisResult)
        {
            MessageBoxResult result = MessageBoxResult.Cancel;
            // Null, or a value whose cast to MessageBoxResult throws, leaves Cancel as the result.
            if (useThisResult != null)
            {
                try
                {
                    result = (MessageBoxResult)useThisResult;
                }
                catch { }
            }
            FinishDialog(result);
        }

        protected void FinishDialog(MessageBoxResult result)
        {
            this.Close();
        }

        public bool DoesContentFit(Size availableSize)
        {
            // Reports a fit for any available size; the argument is not consulted.
            return true;
        }
    }
}
