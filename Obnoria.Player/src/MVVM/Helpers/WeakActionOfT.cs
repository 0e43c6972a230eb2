/*
 * Holds an Action<T> next to a weak reference to its target. A public method of the target itself
 * is stored as a MethodInfo and bound to the target again on each read of Action, so it keeps
 * nothing alive; any other delegate is held strongly. Every Execute overload runs the delegate
 * only while the target lives.
 */
using System;
using System.Reflection;

namespace MVVM.Helpers
{
    public class WeakAction<T> : WeakAction, IExecuteWithObject
    {
        private readonly Action<T> _action;
        // as in WeakAction: a public method of the target itself is bound to it again while it lives
        private readonly MethodInfo _method;
        /// <summary>
        /// Passing null leaves the base class with only the weak reference, so the delegate lives
        /// in this class's fields alone.
        /// </summary>
        public WeakAction(object target, Action<T> action)
            : base(target, null)
        {
            if (action != null && target != null && action.Target == target && action.Method.IsPublic)
            {
                _method = action.Method;
            }
            else
            {
                _action = action;
            }
        }

        public new Action<T> Action
        {
            get
            {
                var target = _method == null ? null : Target;
                return target == null ? _action : (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), target, _method);
            }
        }

        public new void Execute()
        {
            var action = Action;
            if (action != null && IsAlive)
            {
                action(default(T));
            }
        }


        public void Execute(T parameter)
        {
            var action = Action;
            if (action != null && IsAlive)
            {
                action(parameter);
            }
        }
        public void ExecuteWithObject(object parameter)
        {
            Execute((T)parameter);
        }
    }
}
