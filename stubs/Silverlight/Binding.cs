// Stand-in for Silverlight's System.Windows.Data: a binding follows its path from the source
// (an explicit source, a named element, the templated parent or the inherited DataContext)
// through INotifyPropertyChanged and dependency-property changes, converts the value, and in
// two-way mode passes the target's changes back to the source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode
    {
        OneWay = 1,
        OneTime = 2,
        TwoWay = 3
    }

    public enum RelativeSourceMode
    {
        TemplatedParent = 1,
        Self = 2
    }

    public class RelativeSource
    {
        public RelativeSource()
        {
        }

        public RelativeSource(RelativeSourceMode mode)
        {
            Mode = mode;
        }

        public RelativeSourceMode Mode { get; set; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public Binding()
        {
            Mode = BindingMode.OneWay;
            Path = new PropertyPath("");
        }

        public Binding(string path) : this()
        {
            Path = new PropertyPath(path ?? "");
        }

        public PropertyPath Path { get; set; }
        object source;
        /// <summary>The binding's own source; once set, even to null, the inherited DataContext no longer serves.</summary>
        public object Source { get { return source; } set { source = value; SourceSet = true; } }
        internal bool SourceSet { get; private set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public static class BindingOperations
    {
        public static BindingExpressionBase SetBinding(DependencyObject target, DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(target, dp, binding);
            target.SetBindingExpression(dp, expression);
            expression.Attach();
            return expression;
        }
    }

    public abstract class BindingExpressionBase
    {
    }

    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly DependencyObject target;
        readonly DependencyProperty property;
        readonly List<Action> unsubscribe = new List<Action>();
        object leafObject;
        string leafName;
        bool attached;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; private set; }
        internal BindingMode Mode { get { return ParentBinding.Mode; } }
        internal bool IsUpdatingTarget { get; private set; }

        internal void Attach()
        {
            attached = true;
            target.EffectiveValueChanged += TargetChanged;
            Refresh();
        }

        internal void Detach()
        {
            attached = false;
            target.EffectiveValueChanged -= TargetChanged;
            Unsubscribe();
        }

        void TargetChanged(DependencyObject d, DependencyProperty dp)
        {
            // the source can move with the inherited DataContext, the names or the templated parent
            if (dp == FrameworkElement.DataContextProperty && property != FrameworkElement.DataContextProperty && UsesDataContext)
                Refresh();
        }

        bool UsesDataContext
        {
            get { return !ParentBinding.SourceSet && ParentBinding.ElementName == null && ParentBinding.RelativeSource == null; }
        }

        object FindSource()
        {
            var b = ParentBinding;
            if (b.SourceSet) return b.Source;
            if (b.ElementName != null) return FrameworkElement.FindNameFrom(target, b.ElementName);
            if (b.RelativeSource != null)
                return b.RelativeSource.Mode == RelativeSourceMode.Self ? target : FindTemplatedParent(target);
            if (property == FrameworkElement.DataContextProperty)
            {
                var parent = target.InheritanceParent;
                return parent == null ? null : parent.GetValue(FrameworkElement.DataContextProperty);
            }
            var fe = target as FrameworkElement;
            if (fe != null) return fe.DataContext;
            var context = target.InheritanceParent;
            return context == null ? null : context.GetValue(FrameworkElement.DataContextProperty);
        }

        static DependencyObject FindTemplatedParent(DependencyObject d)
        {
            for (var o = d; o != null; o = o.InheritanceParent)
                if (o.TemplatedParent != null) return o.TemplatedParent;
            return null;
        }

        /// <summary>Follows the path again from the source and updates the target.</summary>
        /// <summary>True when the source is found through the element tree (a name or the templated parent).</summary>
        internal bool FollowsTree
        {
            get { return !ParentBinding.SourceSet && (ParentBinding.ElementName != null || ParentBinding.RelativeSource != null || property == FrameworkElement.DataContextProperty); }
        }

        internal void Refresh()
        {
            if (!attached) return;
            Unsubscribe();
            var source = FindSource();
            object value;
            bool ok = Walk(source, out value);
            if (ParentBinding.Mode == BindingMode.OneTime) Unsubscribe();
            UpdateTarget(ok, value);
        }

        bool Walk(object source, out object value)
        {
            value = source;
            leafObject = null;
            leafName = null;
            var steps = ParentBinding.Path.Steps;
            if (source == null) return steps.Count == 0 && ParentBinding.Source != null;
            object current = source;
            for (int i = 0; i < steps.Count; i++)
            {
                if (current == null) return false;
                var step = steps[i];
                Subscribe(current, step.Name);
                if (i == steps.Count - 1 && step.Index == null)
                {
                    leafObject = current;
                    leafName = step.Name;
                }
                object next;
                if (!PropertyPath.TryRead(current, step, out next)) return false;
                current = next;
            }
            value = current;
            return true;
        }

        void Subscribe(object o, string name)
        {
            var notify = o as INotifyPropertyChanged;
            if (notify != null)
            {
                PropertyChangedEventHandler h = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) Changed();
                };
                notify.PropertyChanged += h;
                unsubscribe.Add(() => notify.PropertyChanged -= h);
            }
            var d = o as DependencyObject;
            if (d != null && name != null)
            {
                var dp = DependencyProperty.Find(d.GetType(), name);
                if (dp != null)
                {
                    Action<DependencyObject, DependencyProperty> h = (s, p) => { if (p == dp) Changed(); };
                    d.EffectiveValueChanged += h;
                    unsubscribe.Add(() => d.EffectiveValueChanged -= h);
                }
            }
            var collection = o as System.Collections.Specialized.INotifyCollectionChanged;
            if (collection != null && name == null)
            {
                System.Collections.Specialized.NotifyCollectionChangedEventHandler h = (s, e) => Changed();
                collection.CollectionChanged += h;
                unsubscribe.Add(() => collection.CollectionChanged -= h);
            }
        }

        void Changed()
        {
            // Off the UI thread this stub queues the refresh on the target's dispatcher, unlike
            // Silverlight, which does not marshal and throws UnauthorizedAccessException (invalid
            // cross-thread access) when a bound source raises a change from another thread.
            if (target.CheckAccess()) Refresh();
            else target.Dispatcher.BeginInvoke(Refresh);
        }

        void Unsubscribe()
        {
            foreach (var u in unsubscribe) u();
            unsubscribe.Clear();
        }

        void UpdateTarget(bool ok, object value)
        {
            var b = ParentBinding;
            if (!ok)
            {
                value = b.Converter != null ? b.Converter.Convert(null, property.PropertyType, b.ConverterParameter, CultureInfo.CurrentCulture) : property.GetDefault();
            }
            else
            {
                if (b.Converter != null) value = b.Converter.Convert(value, property.PropertyType, b.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (value == DependencyProperty.UnsetValue) value = property.GetDefault();
            IsUpdatingTarget = true;
            try
            {
                target.SetValue(property, XamlValues.ConvertTo(value, property.PropertyType));
            }
            catch (Exception)
            {
                target.SetValue(property, property.GetDefault());
            }
            finally
            {
                IsUpdatingTarget = false;
            }
        }

        /// <summary>Passes the target's value back to the source (two-way bindings).</summary>
        public void UpdateSource()
        {
            if (ParentBinding.Mode != BindingMode.TwoWay || leafObject == null) return;
            var value = target.GetValue(property);
            var b = ParentBinding;
            var d = leafObject as DependencyObject;
            var dp = d == null ? null : DependencyProperty.Find(d.GetType(), leafName);
            var pi = dp != null ? null : leafObject.GetType().GetProperty(leafName);
            var type = dp != null ? dp.PropertyType : pi != null ? pi.PropertyType : typeof(object);
            if (b.Converter != null) value = b.Converter.ConvertBack(value, type, b.ConverterParameter, CultureInfo.CurrentCulture);
            value = XamlValues.ConvertTo(value, type);
            if (dp != null) d.SetValue(dp, value);
            else if (pi != null && pi.CanWrite) pi.SetValue(leafObject, value, null);
        }
    }
}

namespace System.Windows
{
    using System.Windows.Data;

    public sealed class PropertyPath
    {
        internal sealed class Step
        {
            public string Name;
            public string Index;
        }

        public PropertyPath(string path)
        {
            Path = path ?? "";
            Steps = Parse(Path);
        }

        public string Path { get; private set; }
        internal List<Step> Steps { get; private set; }

        static List<Step> Parse(string path)
        {
            var steps = new List<Step>();
            path = path.Trim();
            if (path == "" || path == ".") return steps;
            foreach (var raw in SplitDots(path))
            {
                var part = raw.Trim();
                string name = part, index = null;
                int open = part.IndexOf('[');
                if (open >= 0)
                {
                    name = part.Substring(0, open);
                    index = part.Substring(open + 1, part.IndexOf(']') - open - 1);
                }
                // An attached-property step such as (Canvas.Left) keeps only the name after the
                // last dot, so the owner type is dropped and the property is looked up on the
                // object's own type, unlike Silverlight, which resolves the owning type of the
                // attached property.
                if (name.StartsWith("(") && name.EndsWith(")"))
                {
                    name = name.Substring(1, name.Length - 2);
                    if (name.Contains(".")) name = name.Substring(name.LastIndexOf('.') + 1);
                }
                if (name != "") steps.Add(new Step { Name = name });
                if (index != null) steps.Add(new Step { Index = index });
            }
            return steps;
        }

        static IEnumerable<string> SplitDots(string path)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < path.Length; i++)
            {
                if (path[i] == '(') depth++;
                else if (path[i] == ')') depth--;
                else if (path[i] == '.' && depth == 0)
                {
                    yield return path.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return path.Substring(start);
        }

        internal static bool TryRead(object o, Step step, out object value)
        {
            value = null;
            if (step.Index != null)
            {
                int n;
                var list = o as IList;
                if (list != null && int.TryParse(step.Index, out n))
                {
                    if (n < 0 || n >= list.Count) return false;
                    value = list[n];
                    return true;
                }
                var indexer = o.GetType().GetProperty("Item");
                if (indexer == null) return false;
                var parameter = indexer.GetIndexParameters();
                if (parameter.Length != 1) return false;
                try
                {
                    value = indexer.GetValue(o, new[] { XamlValues.ConvertTo(step.Index, parameter[0].ParameterType) });
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            var d = o as DependencyObject;
            if (d != null)
            {
                var dp = DependencyProperty.Find(d.GetType(), step.Name);
                if (dp != null && o.GetType().GetProperty(step.Name) == null)
                {
                    value = d.GetValue(dp);
                    return true;
                }
            }
            var pi = o.GetType().GetProperty(step.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (pi == null || pi.GetIndexParameters().Length > 0) return false;
            try
            {
                value = pi.GetValue(pi.GetGetMethod().IsStatic ? null : o, null);
            }
            catch (TargetInvocationException)
            {
                return false;
            }
            return true;
        }
    }
}
