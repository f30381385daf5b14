/*
 * Stand-in for the Blend SDK's System.Windows.Interactivity 4.5, which no registry here serves:
 * triggers, actions and behaviours that attach to a DependencyObject. It holds only what
 * Caliburn.Micro.Platform 2.0.2 and the client call. The assembly is public-signed with the
 * original public key, so that Caliburn's reference to it binds.
 */
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
	public interface IAttachedObject
	{
		DependencyObject AssociatedObject { get; }
		void Attach(DependencyObject dependencyObject);
		void Detach();
	}

	/// <summary>
	/// Attaches every item to the object the collection is attached to, also items added later.
	/// </summary>
	public class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
	{
		private DependencyObject host;

		internal AttachableCollection()
		{
			((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
		}

		internal void AttachAll(DependencyObject dependencyObject)
		{
			host = dependencyObject;
			foreach (var item in this)
				item.Attach(host);
		}

		internal void DetachAll()
		{
			foreach (var item in this)
				item.Detach();
			host = null;
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (host == null)
				return;
			if (e.OldItems != null)
				foreach (T item in e.OldItems)
					item.Detach();
			if (e.NewItems != null)
				foreach (T item in e.NewItems)
					item.Attach(host);
		}
	}

	public class TriggerActionCollection : AttachableCollection<TriggerAction>
	{
	}

	public class TriggerCollection : AttachableCollection<TriggerBase>
	{
	}

	public class BehaviorCollection : AttachableCollection<Behavior>
	{
	}

	public abstract class TriggerAction : Animatable, IAttachedObject
	{
		public DependencyObject AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			AssociatedObject = dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			OnDetaching();
			AssociatedObject = null;
		}

		internal void CallInvoke(object parameter)
		{
			Invoke(parameter);
		}

		protected abstract void Invoke(object parameter);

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

	public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
	{
		protected new T AssociatedObject
		{
			get { return (T)base.AssociatedObject; }
		}
	}

	/// <summary>
	/// Acts on TargetObject when it is set, else on the element named TargetName, else on the
	/// object the action is attached to.
	/// </summary>
	public abstract class TargetedTriggerAction<T> : TriggerAction<DependencyObject> where T : class
	{
		public object TargetObject { get; set; }

		public string TargetName { get; set; }

		protected T Target
		{
			get
			{
				var element = AssociatedObject as FrameworkElement;
				var named = string.IsNullOrEmpty(TargetName) || element == null ? null : element.FindName(TargetName);
				return (TargetObject ?? named ?? AssociatedObject) as T;
			}
		}
	}

	public abstract class TriggerBase : Animatable, IAttachedObject
	{
		protected TriggerBase()
		{
			Actions = new TriggerActionCollection();
		}

		public TriggerActionCollection Actions { get; private set; }

		public DependencyObject AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			AssociatedObject = dependencyObject;
			OnAttached();
			Actions.AttachAll(dependencyObject);
		}

		public void Detach()
		{
			OnDetaching();
			Actions.DetachAll();
			AssociatedObject = null;
		}

		protected void InvokeActions(object parameter)
		{
			foreach (var action in Actions)
				action.CallInvoke(parameter);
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

	public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
	{
		protected new T AssociatedObject
		{
			get { return (T)base.AssociatedObject; }
		}
	}

	/// <summary>
	/// Invokes its actions, with the event's arguments, whenever the attached object raises the
	/// event named EventName.
	/// </summary>
	public class EventTrigger : TriggerBase<DependencyObject>
	{
		private EventInfo eventInfo;
		private Delegate handler;

		public string EventName { get; set; }

		protected override void OnAttached()
		{
			eventInfo = AssociatedObject.GetType().GetEvent(EventName);
			if (eventInfo == null)
				throw new ArgumentException(string.Format("{0} has no event named {1}", AssociatedObject.GetType(), EventName));
			handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, "OnEvent");
			eventInfo.AddEventHandler(AssociatedObject, handler);
		}

		protected override void OnDetaching()
		{
			eventInfo.RemoveEventHandler(AssociatedObject, handler);
		}

		private void OnEvent(object sender, EventArgs eventArgs)
		{
			InvokeActions(eventArgs);
		}
	}

	public abstract class Behavior : Animatable, IAttachedObject
	{
		public DependencyObject AssociatedObject { get; private set; }

		public void Attach(DependencyObject dependencyObject)
		{
			AssociatedObject = dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			OnDetaching();
			AssociatedObject = null;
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

	public abstract class Behavior<T> : Behavior where T : DependencyObject
	{
		protected new T AssociatedObject
		{
			get { return (T)base.AssociatedObject; }
		}
	}

	public static class Interaction
	{
		private static readonly DependencyProperty TriggersProperty =
			DependencyProperty.RegisterAttached("Triggers", typeof(TriggerCollection), typeof(Interaction));

		// Registered under another name than the XAML property, so that the XAML reader adds to the
		// collection GetBehaviors makes instead of reading the property's value directly.
		private static readonly DependencyProperty BehaviorsProperty =
			DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

		public static TriggerCollection GetTriggers(DependencyObject obj)
		{
			return GetCollection<TriggerCollection, TriggerBase>(obj, TriggersProperty);
		}

		public static BehaviorCollection GetBehaviors(DependencyObject obj)
		{
			return GetCollection<BehaviorCollection, Behavior>(obj, BehaviorsProperty);
		}

		/// <summary>
		/// The collection attached to the object under the property; it is made on first use.
		/// </summary>
		private static T GetCollection<T, TItem>(DependencyObject obj, DependencyProperty property)
			where T : AttachableCollection<TItem>, new() where TItem : DependencyObject, IAttachedObject
		{
			var collection = (T)obj.GetValue(property);
			if (collection == null)
			{
				collection = new T();
				collection.AttachAll(obj);
				obj.SetValue(property, collection);
			}
			return collection;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class DefaultTriggerAttribute : Attribute
	{
		public DefaultTriggerAttribute(Type targetType, Type triggerType, object parameter)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TypeConstraintAttribute : Attribute
	{
		public TypeConstraintAttribute(Type constraint)
		{
		}
	}
}
