/*
 * Hosts a view paired with a view model, either given directly as instances or built from types
 * through a shared object factory. When the control loads, or its DataContext changes while
 * loaded, Connect tears down any earlier pairing, resolves both pieces, passes the control's own
 * DataContext to the view model's Load, makes the view model the view's DataContext, and shows the
 * view as Content. Unloading runs the same teardown, calling Unload on the shown view model and
 * clearing Content.
 */
using DentalConfig.Services;
using DentalConfig.TypeExtensions;
using DentalConfig.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DentalGUIHelper {
    /// <summary>
    /// A child element written inside this control in XAML sets View, not Content; Content is only
    /// assigned by Connect.
    /// </summary>
    [ContentProperty("View")]
    public class MvvmResolverControl : ContentControl {
        /// <summary>
        /// None of the four properties has a change callback, so changing one after loading has no
        /// effect until the next Loaded or DataContext change.
        /// </summary>
        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(FrameworkElement), typeof(MvvmResolverControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IViewModel), typeof(MvvmResolverControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewTypeProperty =
            DependencyProperty.Register("ViewType", typeof(Type), typeof(MvvmResolverControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ViewModelTypeProperty =
            DependencyProperty.Register("ViewModelType", typeof(Type), typeof(MvvmResolverControl), new PropertyMetadata(null));

        /// <summary>
        /// Static, so one factory is shared by every instance of the control.
        /// </summary>
        private static IObjectFactoryService _objectFactoryService;

        public static IObjectFactoryService ObjectFactoryService {
            // Falls back lazily to DefaultInstance, including after the setter has been given
            // null.
            get { return _objectFactoryService ?? (_objectFactoryService = DentalConfig.Services.ObjectFactoryService.DefaultInstance); }
            set { _objectFactoryService = value; }
        }

        public MvvmResolverControl() {
            DataContextChanged += MvvmResolverControl_DataContextChanged;
            Unloaded += MvvmResolverControl_Unloaded;
            Loaded += MvvmResolverControl_Loaded;
        }

        /// <summary>
        /// Disconnecting first makes sure the previous view model is unloaded before a new one is
        /// loaded; if either piece cannot be resolved, the method stops without setting Content.
        /// </summary>
        internal void Connect() {
            this.Disconnect();
            FrameworkElement view = this.GetView();
            IViewModel viewModel = this.GetViewModel();
            if (view == null || viewModel == null) {
                return;
            }
            viewModel.Load(DataContext);
            view.DataContext = viewModel;
            Content = view;
        }

        private void MvvmResolverControl_Loaded(object sender, RoutedEventArgs e) {
            this.Connect();
        }

        private void MvvmResolverControl_Unloaded(object sender, RoutedEventArgs e) {
            this.Disconnect();
        }

        private void Disconnect() {
            IViewModel viewModel;
            // Teardown only happens when Content is a FrameworkElement whose DataContext is an
            // IViewModel; otherwise Content is left as it is and nothing is unloaded.
            FrameworkElement frameworkElement = Content as FrameworkElement;
            if (frameworkElement == null) {
                viewModel = null;
            }
            else {
                viewModel = (frameworkElement.DataContext as IViewModel);
            }
            if (viewModel == null) {
                return;
            }
            viewModel.Unload();
            Content = null;
        }

        private void MvvmResolverControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Before loading, the Loaded handler will connect anyway, so connecting here would be
            // redundant.
            if (!IsLoaded) {
                return;
            }
            if (sender != null) {
                sender.As<MvvmResolverControl>().Connect();
            }
        }

        private object CreateObject(Type type) {
            // A null type yields null, which makes Connect skip the pairing.
            if (!(type != null)) {
                return null;
            }
            return ObjectFactoryService.Create(type);
        }

        private FrameworkElement GetView() {
            // An explicit View wins over ViewType; that instance is reused on every reconnect,
            // while the type path creates a new object each time.
            object obj = View ?? CreateObject(ViewType);
            if (obj == null) {
                return null;
            }
            return obj.As<FrameworkElement>();
        }

        private IViewModel GetViewModel() {
            object obj = ViewModel ?? CreateObject(ViewModelType);
            if (obj == null) {
                return null;
            }
            return obj.As<IViewModel>();
        }

        public FrameworkElement View {
            get { return (FrameworkElement)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public IViewModel ViewModel {
            get { return (IViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public Type ViewType {
            get { return (Type)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        public Type ViewModelType {
            get { return (Type)GetValue(ViewModelTypeProperty); }
            set { SetValue(ViewModelTypeProperty, value); }
        }
    }
}
