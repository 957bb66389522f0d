// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here). Holds only what the
// project's behaviors call: Attach/Detach, AssociatedObject, OnAttached and OnDetaching.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
	/// <summary>
	/// Adds behaviour to one element. Attach sets AssociatedObject and then calls OnAttached;
	/// Detach calls OnDetaching while AssociatedObject is still set and then clears it. It is a
	/// Freezable so that a behavior held in an element's behaviors collection gets the element's
	/// inheritance context, and bindings on its properties see the element's DataContext.
	/// </summary>
	public abstract class Behavior : Animatable
	{
		private DependencyObject _associatedObject;

		protected DependencyObject AssociatedObject => _associatedObject;

		/// <summary>Attaching to the element already held does nothing; a behavior serves one element at a time.</summary>
		public void Attach(DependencyObject dependencyObject)
		{
			if (ReferenceEquals(dependencyObject, _associatedObject)) {
				return;
			}
			if (_associatedObject != null) {
				throw new InvalidOperationException(GetType().Name + " is already attached to another element.");
			}
			_associatedObject = dependencyObject;
			OnAttached();
		}

		/// <summary>Detaching a behavior that is not attached does nothing.</summary>
		public void Detach()
		{
			if (_associatedObject == null) {
				return;
			}
			OnDetaching();
			_associatedObject = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}

		protected override Freezable CreateInstanceCore()
		{
			return (Freezable)Activator.CreateInstance(GetType());
		}
	}

	/// <summary>A behavior for elements of type T, with AssociatedObject typed as T.</summary>
	public abstract class Behavior<T> : Behavior where T : DependencyObject
	{
		protected new T AssociatedObject => (T)base.AssociatedObject;
	}
}
