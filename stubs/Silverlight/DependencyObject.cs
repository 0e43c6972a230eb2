// Stand-in for Silverlight's dependency property system (System.Windows): registered properties
// with defaults and change callbacks; each object keeps local, animated, style and template-bound
// values (animation first, then local, then style); inherited properties (DataContext) come from
// the parent element.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) : this(defaultValue, null)
        {
        }

        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) : this(null, propertyChangedCallback)
        {
            HasNoDefault = true;
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
        internal bool HasNoDefault { get; private set; }
    }

    public sealed class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<Type, Dictionary<string, DependencyProperty>> registry = new Dictionary<Type, Dictionary<string, DependencyProperty>>();

        DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata;
            IsAttached = attached;
        }

        public string Name { get; private set; }
        public Type PropertyType { get; private set; }
        public Type OwnerType { get; private set; }
        internal PropertyMetadata Metadata { get; private set; }
        internal bool IsAttached { get; private set; }
        internal bool Inherits { get; set; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, typeMetadata, false));
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Add(new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true));
        }

        static DependencyProperty Add(DependencyProperty dp)
        {
            lock (registry)
            {
                Dictionary<string, DependencyProperty> byName;
                if (!registry.TryGetValue(dp.OwnerType, out byName)) registry[dp.OwnerType] = byName = new Dictionary<string, DependencyProperty>();
                byName[dp.Name] = dp;
            }
            return dp;
        }

        /// <summary>The property of that name registered by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                {
                    Dictionary<string, DependencyProperty> byName;
                    DependencyProperty dp;
                    if (registry.TryGetValue(t, out byName) && byName.TryGetValue(name, out dp)) return dp;
                }
            }
            return null;
        }

        internal object GetDefault()
        {
            if (Metadata != null && !Metadata.HasNoDefault && Metadata.DefaultValue != null) return Metadata.DefaultValue;
            return PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null;
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    /// <summary>
    /// This stub has no ClearValue, which Silverlight's DependencyObject offers.
    /// </summary>
    public abstract class DependencyObject
    {
        sealed class Entry
        {
            public object Local = DependencyProperty.UnsetValue;
            public object Animated = DependencyProperty.UnsetValue;
            public object Styled = DependencyProperty.UnsetValue;
            public BindingExpression Binding;
        }

        readonly Dictionary<DependencyProperty, Entry> entries = new Dictionary<DependencyProperty, Entry>();

        /// <summary>Raised after any property's effective value changed (bindings listen here).</summary>
        internal event Action<DependencyObject, DependencyProperty> EffectiveValueChanged;

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        /// <summary>The element whose inherited values and names this object sees (for objects outside the element tree).</summary>
        internal DependencyObject InheritanceContext { get; set; }

        /// <summary>The control whose template created this object.</summary>
        internal DependencyObject TemplatedParent { get; set; }

        /// <summary>
        /// This stub has no thread check. Silverlight throws UnauthorizedAccessException when this
        /// is called off the UI thread.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            Entry e;
            if (entries.TryGetValue(dp, out e))
            {
                if (e.Animated != DependencyProperty.UnsetValue) return e.Animated;
                if (e.Local != DependencyProperty.UnsetValue) return e.Local;
                if (e.Styled != DependencyProperty.UnsetValue) return e.Styled;
            }
            if (dp.Inherits)
            {
                var parent = InheritanceParent;
                if (parent != null) return parent.GetValue(dp);
            }
            return dp.GetDefault();
        }

        public object ReadLocalValue(DependencyProperty dp)
        {
            Entry e;
            if (entries.TryGetValue(dp, out e))
            {
                if (e.Binding != null) return e.Binding;
                return e.Local;
            }
            return DependencyProperty.UnsetValue;
        }

        internal bool HasLocalOrStyleValue(DependencyProperty dp)
        {
            Entry e;
            return entries.TryGetValue(dp, out e) && (e.Local != DependencyProperty.UnsetValue || e.Styled != DependencyProperty.UnsetValue || e.Animated != DependencyProperty.UnsetValue);
        }

        /// <summary>Sets the local value; a one-way binding on the property is dropped, a two-way one passes the value back.</summary>
        public void SetValue(DependencyProperty dp, object value)
        {
            var binding = value as Binding;
            if (binding != null && !typeof(Binding).IsAssignableFrom(dp.PropertyType))
            {
                BindingOperations.SetBinding(this, dp, binding);
                return;
            }
            var e = GetEntry(dp);
            if (e.Binding != null && e.Binding.Mode != BindingMode.TwoWay && !e.Binding.IsUpdatingTarget)
            {
                e.Binding.Detach();
                e.Binding = null;
            }
            Change(dp, () => e.Local = value);
            if (e.Binding != null && !e.Binding.IsUpdatingTarget) e.Binding.UpdateSource();
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            var e = GetEntry(dp);
            Change(dp, () => e.Styled = value);
        }

        internal void SetAnimatedValue(DependencyProperty dp, object value)
        {
            var e = GetEntry(dp);
            Change(dp, () => e.Animated = value);
        }

        /// <summary>Drops the animated value while it is still that one (a later animation of the property holds its own).</summary>
        internal void ReleaseAnimatedValue(DependencyProperty dp, object held)
        {
            if (ReferenceEquals(GetEntry(dp).Animated, held)) SetAnimatedValue(dp, DependencyProperty.UnsetValue);
        }

        internal void SetBindingExpression(DependencyProperty dp, BindingExpression expression)
        {
            var e = GetEntry(dp);
            if (e.Binding != null) e.Binding.Detach();
            e.Binding = expression;
        }

        /// <summary>After the object joins a tree: bindings to named elements or the templated parent look again.</summary>
        internal void RefreshTreeBindings()
        {
            foreach (var e in new List<Entry>(entries.Values))
                if (e.Binding != null && e.Binding.FollowsTree) e.Binding.Refresh();
        }

        Entry GetEntry(DependencyProperty dp)
        {
            Entry e;
            if (!entries.TryGetValue(dp, out e)) entries[dp] = e = new Entry();
            return e;
        }

        void Change(DependencyProperty dp, Action set)
        {
            var old = GetValue(dp);
            set();
            var now = GetValue(dp);
            if (!Equals(old, now)) RaiseChanged(dp, old, now);
        }

        internal void RaiseChanged(DependencyProperty dp, object old, object now)
        {
            if (dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(dp, old, now));
            OnEffectiveValueChanged(dp, old, now);
            var handler = EffectiveValueChanged;
            if (handler != null) handler(this, dp);
        }

        /// <summary>For the element classes: react to a change of any property.</summary>
        internal virtual void OnEffectiveValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
        }

        /// <summary>Where inherited values come from.</summary>
        internal virtual DependencyObject InheritanceParent
        {
            get { return InheritanceContext; }
        }

        /// <summary>Tells this object (and what inherits from it) that an inherited value may have changed.</summary>
        internal void InvalidateInherited(DependencyProperty dp, object oldValue)
        {
            if (HasLocalOrStyleValue(dp)) return;
            var now = GetValue(dp);
            if (!Equals(oldValue, now)) RaiseChanged(dp, oldValue, now);
        }
    }
}
