using System;
using System.Reflection;

namespace MVVM.Helpers
{
    public class WeakAction
    {
        private readonly Action _action;
        // a public method of the target itself is kept without the target, and bound to it again while it lives
        // (Silverlight's reflection binds only public methods); any other action is kept as it is
        private readonly MethodInfo _method;
        private WeakReference _reference;

        public WeakAction(object target, Action action)
        {
            _reference = new WeakReference(target);
            if (action != null && target != null && action.Target == target && action.Method.IsPublic)
            {
                _method = action.Method;
            }
            else
            {
                _action = action;
            }
        }

        public Action Action
        {
            get
            {
                var target = _method == null ? null : Target;
                return target == null ? _action : (Action)Delegate.CreateDelegate(typeof(Action), target, _method);
            }
        }

        public bool IsAlive
        {
            get
            {
                if (_reference == null)
                {
                    return false;
                }
                return _reference.IsAlive;
            }
        }

        public object Target
        {
            get
            {
                if (_reference == null)
                {
                    return null;
                }
                return _reference.Target;
            }
        }

        public void Execute()
        {
            var action = Action;
            if (action != null && IsAlive)
            {
                action();
            }
        }

        public void MarkForDeletion()
        {
            _reference = null;
        }
    }
}
