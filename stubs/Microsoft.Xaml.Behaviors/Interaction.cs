// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): Interaction with the
// behaviors collection as an attached property, and the collection that attaches what it holds.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
	public static class Interaction
	{
		private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
			"ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

		/// <summary>
		/// The element's behaviors, created on first use and bound to the element, so that a
		/// behavior added here (in XAML or code) is attached to it and one removed is detached.
		/// </summary>
		public static BehaviorCollection GetBehaviors(DependencyObject obj)
		{
			var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
			if (behaviors == null) {
				behaviors = new BehaviorCollection();
				obj.SetValue(BehaviorsProperty, behaviors);
				behaviors.Attach(obj);
			}
			return behaviors;
		}
	}

	/// <summary>Keeps each behavior it holds attached to its owner element.</summary>
	public sealed class BehaviorCollection : FreezableCollection<Behavior>
	{
		private readonly List<Behavior> _attached = new List<Behavior>();
		private DependencyObject _owner;

		public BehaviorCollection()
		{
			((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
		}

		internal void Attach(DependencyObject owner)
		{
			_owner = owner;
			Sync();
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Sync();
		}

		/// <summary>Detaches the behaviors that left the collection and attaches those that joined it.</summary>
		private void Sync()
		{
			if (_owner == null) {
				return;
			}
			foreach (Behavior behavior in _attached.Where(b => !Contains(b)).ToList()) {
				behavior.Detach();
				_attached.Remove(behavior);
			}
			foreach (Behavior behavior in this.Where(b => !_attached.Contains(b)).ToList()) {
				behavior.Attach(_owner);
				_attached.Add(behavior);
			}
		}

		protected override Freezable CreateInstanceCore()
		{
			return new BehaviorCollection();
		}
	}
}
