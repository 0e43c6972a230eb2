// Stand-in for Silverlight's styles, resources, templates and visual states (System.Windows):
// a Style's setters give style values; templates keep their XAML and build a new tree each time
// they are used; VisualStateManager.GoToState records the state and runs its storyboard.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows
{
    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Type TargetType { get; set; }
        public SetterBaseCollection Setters { get; private set; }

        /// <summary>This style's setters (the first for a property wins).</summary>
        internal IEnumerable<Setter> AllSetters()
        {
            var seen = new HashSet<string>();
            foreach (var setter in Setters.OfType<Setter>())
                if (seen.Add(setter.PropertyName)) yield return setter;
        }
    }

    public abstract class SetterBase : DependencyObject
    {
    }

    public class SetterBaseCollection : List<SetterBase>
    {
    }

    public sealed class Setter : SetterBase
    {
        object converted;
        DependencyProperty convertedFor;

        public Setter()
        {
        }

        public DependencyProperty Property { get; set; }
        public object Value { get; set; }

        /// <summary>The property's name as written in XAML (resolved against the styled element).</summary>
        internal string PropertyName
        {
            get { return Property != null ? Property.Name : propertyName; }
            set { propertyName = value; }
        }

        string propertyName;

        internal DependencyProperty ResolveProperty(Type target)
        {
            if (Property != null) return Property;
            if (propertyName == null) return null;
            var name = propertyName;
            int dot = name.LastIndexOf('.');
            if (dot >= 0)
            {
                var owner = XamlReaderContext.ResolveTypeName(name.Substring(0, dot), Scope);
                return owner == null ? null : DependencyProperty.Find(owner, name.Substring(dot + 1));
            }
            return DependencyProperty.Find(target, name);
        }

        /// <summary>Where the setter was read (for names of types and resources in its value).</summary>
        internal XamlReaderContext Scope { get; set; }

        internal object ValueFor(DependencyProperty dp)
        {
            if (convertedFor != dp)
            {
                converted = XamlValues.ConvertTo(Value, dp.PropertyType);
                convertedFor = dp;
            }
            return converted;
        }
    }

    public class ResourceDictionary : DependencyObject, IDictionary, IEnumerable
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();

        /// <summary>
        /// Only stored: setting Source loads nothing here, whereas in Silverlight it reads the
        /// resources of the XAML file at that URI into the dictionary.
        /// </summary>
        public Uri Source { get; set; }
        internal FrameworkElement Owner { get; set; }

        public object this[object key]
        {
            get
            {
                object v;
                if (items.TryGetValue(key, out v)) return v;
                return null;
            }
            set { items[key] = value; }
        }

        public bool Contains(object key)
        {
            return items.ContainsKey(key);
        }

        /// <summary>
        /// A key that is already present is overwritten here; Silverlight's ResourceDictionary.Add
        /// throws ArgumentException for a duplicate key.
        /// </summary>
        public void Add(object key, object value)
        {
            items[key] = value;
        }

        public void Remove(object key)
        {
            items.Remove(key);
        }

        public void Clear()
        {
            items.Clear();
        }

        public int Count { get { return items.Count; } }
        public ICollection Keys { get { return items.Keys; } }
        public ICollection Values { get { return items.Values; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return items; } }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)items).CopyTo(array, index);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return ((IDictionary)items).GetEnumerator();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's XAML, kept until the template is used.</summary>
        internal XElement Content { get; set; }
        internal XamlReaderContext Scope { get; set; }

        /// <summary>Builds the template's tree; names live in the tree's own scope.</summary>
        internal FrameworkElement Build(DependencyObject templatedParent)
        {
            if (Content == null) return null;
            return (FrameworkElement)XamlReaderContext.BuildTemplate(this, templatedParent);
        }
    }

    public sealed class DataTemplate : FrameworkTemplate
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    // visual states -------------------------------------------------------------------------

    public class VisualStateManager : DependencyObject
    {
        public static readonly DependencyProperty VisualStateGroupsProperty = DependencyProperty.RegisterAttached("VisualStateGroups", typeof(IList), typeof(VisualStateManager), null);
        static readonly DependencyProperty CurrentStatesProperty = DependencyProperty.RegisterAttached("CurrentStates", typeof(List<string>), typeof(VisualStateManager), null);

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            var groups = (IList)obj.GetValue(VisualStateGroupsProperty);
            if (groups == null)
            {
                groups = new List<VisualStateGroup>();
                obj.SetValue(VisualStateGroupsProperty, groups);
            }
            return groups;
        }

        /// <summary>Moves the control's template root (or the element itself) into that state.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // useTransitions is ignored and no VisualTransition runs, so the new state's
            // storyboard starts at once; Silverlight plays the group's matching transition first
            // when useTransitions is true.
            return GoToStateOn(control, control.TemplateRoot ?? control.ContentRoot, stateName);
        }

        internal static bool GoToStateOn(FrameworkElement owner, FrameworkElement root, string stateName)
        {
            var states = (List<string>)owner.GetValue(CurrentStatesProperty);
            if (states == null)
            {
                states = new List<string>();
                owner.SetValue(CurrentStatesProperty, states);
            }
            if (root == null) return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
            {
                var state = group.States.OfType<VisualState>().FirstOrDefault(s => s.Name == stateName);
                if (state == null) continue;
                if (group.CurrentState != null)
                {
                    states.Remove(group.CurrentState.Name);
                    if (group.CurrentState.Storyboard != null) group.CurrentState.Storyboard.Stop();
                }
                group.CurrentState = state;
                states.Add(stateName);
                if (state.Storyboard != null)
                {
                    state.Storyboard.Scope = root;
                    state.Storyboard.BeginImmediately();
                }
                return true;
            }
            return false;
        }

        /// <summary>The states the element is in (one per group).</summary>
        internal static IEnumerable<string> CurrentStates(FrameworkElement owner)
        {
            return (IEnumerable<string>)owner.GetValue(CurrentStatesProperty) ?? new string[0];
        }
    }

    [ContentProperty("States")]
    public sealed class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new List<VisualState>();
        }

        public string Name { get; set; }
        public IList States { get; private set; }
        public VisualState CurrentState { get; internal set; }
    }

    [ContentProperty("Storyboard")]
    public sealed class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}
