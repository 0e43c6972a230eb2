// Stand-in for the Blend SDK's System.Windows.Interactivity: behaviors and triggers attached to an
// element (in code, or in XAML through Interaction.Behaviors / Interaction.Triggers); a trigger runs
// its actions.
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }
        void Attach(DependencyObject dependencyObject);
        void Detach();
    }

    /// <summary>What behaviors and triggers share: the element they are attached to, told by OnAttached and OnDetaching.</summary>
    public abstract class AttachableObject : DependencyObject, IAttachedObject
    {
        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Attach here takes any element, even when the object is already attached elsewhere, and
        /// never checks it against T. In the Blend SDK, attaching to a second element, or a
        /// Behavior&lt;T&gt; to an element of the wrong type, throws InvalidOperationException.
        /// </summary>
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
    }

    public abstract class Behavior : AttachableObject
    {
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    public abstract class TriggerAction : DependencyObject
    {
        internal abstract void InvokeCore(object parameter);
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected abstract void Invoke(object parameter);

        internal override void InvokeCore(object parameter)
        {
            Invoke(parameter);
        }
    }

    public class TriggerActionCollection : Collection<TriggerAction>
    {
    }

    [Markup.ContentProperty("Actions")]
    public abstract class TriggerBase : AttachableObject
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection();
        }

        public TriggerActionCollection Actions { get; private set; }

        /// <summary>
        /// Every action runs. Actions here have no IsEnabled and are never attached to the
        /// trigger's element, unlike the Blend SDK, where each action is attached and a disabled
        /// one is skipped.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.InvokeCore(parameter);
            }
        }
    }

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }

    /// <summary>Attaches each item to the element as it is added.</summary>
    public sealed class AttachedCollection<T> : Collection<T> where T : IAttachedObject
    {
        readonly DependencyObject owner;

        internal AttachedCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(AttachedCollection<Behavior>), typeof(Interaction), null);
        static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached("Triggers", typeof(AttachedCollection<TriggerBase>), typeof(Interaction), null);

        public static AttachedCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            var list = (AttachedCollection<Behavior>)obj.GetValue(BehaviorsProperty);
            if (list == null) obj.SetValue(BehaviorsProperty, list = new AttachedCollection<Behavior>(obj));
            return list;
        }

        public static AttachedCollection<TriggerBase> GetTriggers(DependencyObject obj)
        {
            var list = (AttachedCollection<TriggerBase>)obj.GetValue(TriggersProperty);
            if (list == null) obj.SetValue(TriggersProperty, list = new AttachedCollection<TriggerBase>(obj));
            return list;
        }
    }
}
