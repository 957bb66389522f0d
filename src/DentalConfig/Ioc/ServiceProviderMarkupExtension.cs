using System;
using System.Windows.Markup;

namespace DentalConfig.Ioc
{
    /// <summary>
    /// Base class for CustomMarkupExtensions requiring access to the current <see cref="IServiceProvider"/>.
    /// </summary>
    public abstract class ServiceProviderMarkupExtension : MarkupExtension
    {
        /// <summary>
        /// Receives the app-wide provider, not the one the XAML parser supplies.
        /// </summary>
        protected abstract object OnProvideValue(IServiceProvider serviceProvider);

        /// <summary>
        /// Sealed, so subclasses cannot bypass the app-wide provider. It is null if called before
        /// startup sets it.
        /// </summary>
        public sealed override object ProvideValue(IServiceProvider serviceProvider)
        {
            // General dependency retrieval should not typically rely on the provided
            // serviceProvider though it usually can.

            return OnProvideValue(DependencyFactoryContainer.ServiceProvider);
        }
    }
}
