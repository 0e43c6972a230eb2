// Stand-in for Silverlight's element tree (System.Windows): UIElement and FrameworkElement with
// parent links, the inherited DataContext, names, resources, styles, Loaded when the tree is
// attached to the application's root visual, and input events raised by the host (keys and mouse
// buttons bubble up the tree until handled). There is no layout or rendering: sizes are the ones set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception error)
        {
            ErrorException = error;
        }

        public Exception ErrorException { get; internal set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public enum Visibility
    {
        Visible = 0,
        Collapsed = 1
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Geometry Clip
        {
            get { return (Geometry)GetValue(ClipProperty); }
            set { SetValue(ClipProperty, value); }
        }

        public Size RenderSize { get; internal set; }

        public event KeyEventHandler KeyUp;
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        public void Measure(Size availableSize)
        {
            // This stub only runs MeasureCore and discards its result, whereas Silverlight's
            // Measure also stores that result as the element's DesiredSize.
            MeasureCore(availableSize);
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size(0, 0);
        }

        /// <summary>
        /// Empty in this stub, so nothing is queued, whereas Silverlight's InvalidateMeasure marks
        /// the element so that a later layout pass measures it again.
        /// </summary>
        public void InvalidateMeasure()
        {
        }

        /// <summary>The elements under this one in the tree (content, children, template root).</summary>
        internal virtual IEnumerable<UIElement> VisualChildren
        {
            get { yield break; }
        }

        internal virtual UIElement VisualParent
        {
            get { return null; }
        }

        // input raised by the host ------------------------------------------------------------

        internal virtual void OnMouseEnterCore(MouseEventArgs e)
        {
        }

        internal virtual void OnMouseLeaveCore(MouseEventArgs e)
        {
        }

        internal virtual void OnMouseLeftButtonUpCore(MouseButtonEventArgs e)
        {
        }

        internal virtual void OnGotFocusCore(RoutedEventArgs e)
        {
        }

        internal virtual void OnLostFocusCore(RoutedEventArgs e)
        {
        }

        internal void RaiseKeyUp(KeyEventArgs e)
        {
            e.OriginalSource = this;
            for (var el = this; el != null && !e.Handled; el = el.VisualParent)
            {
                var handler = el.KeyUp;
                if (handler != null) handler(el, e);
            }
        }

        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            e.OriginalSource = this;
            for (var el = this; el != null && !e.Handled; el = el.VisualParent)
            {
                el.OnMouseLeftButtonUpCore(e);
                if (e.Handled) break;
                var handler = el.MouseLeftButtonUp;
                if (handler != null) handler(el, e);
            }
        }

        internal void RaiseMouseEnter(bool enter)
        {
            var e = new MouseEventArgs { OriginalSource = this };
            if (enter)
            {
                OnMouseEnterCore(e);
                if (MouseEnter != null) MouseEnter(this, e);
            }
            else
            {
                OnMouseLeaveCore(e);
                if (MouseLeave != null) MouseLeave(this, e);
            }
        }

        internal void RaiseFocus(bool got)
        {
            var e = new RoutedEventArgs { OriginalSource = this };
            for (var el = this; el != null; el = el.VisualParent)
            {
                if (got)
                {
                    el.OnGotFocusCore(e);
                    if (el.GotFocus != null) el.GotFocus(el, e);
                }
                else
                {
                    el.OnLostFocusCore(e);
                    if (el.LostFocus != null) el.LostFocus(el, e);
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ApplyStyle((Style)e.OldValue, (Style)e.NewValue)));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        FrameworkElement parent;
        ResourceDictionary resources;
        Size lastSize;
        bool loaded;

        public object DataContext
        {
            get { return GetValue(DataContextProperty); }
            set { SetValue(DataContextProperty, value); }
        }

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }

        /// <summary>The size set on the element (there is no layout pass).</summary>
        public double ActualWidth
        {
            // This stub gives Width when it is set and RenderSize otherwise, whereas Silverlight's
            // ActualWidth and ActualHeight come only from the last layout pass, so a set Width
            // does not show there until layout has run.
            get { return double.IsNaN(Width) ? RenderSize.Width : Width; }
        }

        public double ActualHeight
        {
            get { return double.IsNaN(Height) ? RenderSize.Height : Height; }
        }

        public DependencyObject Parent
        {
            get { return parent; }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary { Owner = this }); }
            set
            {
                resources = value;
                if (value != null) value.Owner = this;
            }
        }

        public event RoutedEventHandler Loaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            return BindingOperations.SetBinding(this, dp, binding);
        }

        public object FindName(string name)
        {
            return FindNameFrom(this, name);
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            foreach (var child in VisualChildren) child.Measure(availableSize);
            return new Size(0, 0);
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            return MeasureOverride(availableSize);
        }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>Names registered by the XAML or template that this element is the root of.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        internal override DependencyObject InheritanceParent
        {
            get { return (DependencyObject)parent ?? InheritanceContext; }
        }

        internal override UIElement VisualParent
        {
            get { return parent; }
        }

        internal bool IsLoaded
        {
            get { return loaded; }
        }

        /// <summary>Links a child under this element; its inherited values, Loaded and (in a live tree) its size follow.</summary>
        internal void AddChild(DependencyObject child)
        {
            AddChild(child, true);
        }

        internal void AddChild(DependencyObject child, bool attach)
        {
            var fe = child as FrameworkElement;
            if (fe == null)
            {
                if (child != null) child.InheritanceContext = this;
                return;
            }
            if (fe.parent == this) return;
            var old = fe.DataContext;
            fe.parent = this;
            fe.InvalidateInherited(DataContextProperty, old);
            if (loaded && attach)
            {
                fe.Attach();
                fe.ArrangeTree(RenderSize);
            }
        }

        internal void RemoveChild(DependencyObject child)
        {
            var fe = child as FrameworkElement;
            if (fe == null || fe.parent != this) return;
            var old = fe.DataContext;
            fe.parent = null;
            fe.InvalidateInherited(DataContextProperty, old);
            if (fe.loaded) fe.Detach();
        }

        /// <summary>The element joins the live tree: its template is applied and Loaded follows.</summary>
        internal void Attach()
        {
            if (loaded) return;
            loaded = true;
            RefreshTreeBindings();
            OnAttaching();
            foreach (var child in VisualChildren.ToList())
            {
                var fe = child as FrameworkElement;
                if (fe != null) fe.Attach();
            }
            System.Windows.Threading.Dispatcher.UI.Post(() =>
            {
                if (!loaded) return;
                var handler = Loaded;
                if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            });
        }

        internal void Detach()
        {
            if (!loaded) return;
            loaded = false;
            foreach (var child in VisualChildren.ToList())
            {
                var fe = child as FrameworkElement;
                if (fe != null) fe.Detach();
            }
        }

        /// <summary>Before the element's children join the live tree (controls apply their template here).</summary>
        internal virtual void OnAttaching()
        {
        }

        internal override void OnEffectiveValueChanged(DependencyProperty dp, object oldValue, object newValue)
        {
            if (dp.Inherits)
            {
                foreach (var child in VisualChildren.ToList()) child.InvalidateInherited(dp, oldValue);
            }
            // This stub raises SizeChanged as soon as Width or Height is set, whereas Silverlight
            // raises it only after a layout pass has changed the rendered size.
            if (dp == WidthProperty || dp == HeightProperty)
            {
                var size = new Size(ActualWidth, ActualHeight);
                if (size != lastSize)
                {
                    lastSize = size;
                    var handler = SizeChanged;
                    if (handler != null) handler(this, new SizeChangedEventArgs());
                }
            }
        }

        /// <summary>The plain layout there is: an element takes its set size, else the size it is given, and passes it on.</summary>
        internal void ArrangeTree(Size available)
        {
            var size = new Size(double.IsNaN(Width) ? available.Width : Width, double.IsNaN(Height) ? available.Height : Height);
            RenderSize = size;
            if (size != lastSize)
            {
                lastSize = size;
                var handler = SizeChanged;
                if (handler != null) handler(this, new SizeChangedEventArgs());
            }
            foreach (var child in VisualChildren.OfType<FrameworkElement>().ToList()) child.ArrangeTree(size);
        }

        // styles ------------------------------------------------------------------------------

        void ApplyStyle(Style old, Style style)
        {
            if (old != null)
                foreach (var setter in old.AllSetters())
                {
                    var dp = setter.ResolveProperty(GetType());
                    if (dp != null) SetStyleValue(dp, DependencyProperty.UnsetValue);
                }
            if (style != null) SetStyleValues(style, false);
        }

        /// <summary>Gives the style's setters as style values (a default style only to properties that have none yet).</summary>
        internal void SetStyleValues(Style style, bool onlyUnset)
        {
            foreach (var setter in style.AllSetters().Reverse())
            {
                var dp = setter.ResolveProperty(GetType());
                if (dp != null && !(onlyUnset && HasLocalOrStyleValue(dp))) SetStyleValue(dp, setter.ValueFor(dp));
            }
        }

        // names and resources -------------------------------------------------------------------

        internal static object FindNameFrom(DependencyObject start, string name)
        {
            for (var d = start; d != null; d = d.InheritanceParent)
            {
                var fe = d as FrameworkElement;
                if (fe == null || fe.NameScope == null) continue;
                object found;
                if (fe.NameScope.TryGetValue(name, out found)) return found;
                var inTree = FindInTree(fe, name);
                if (inTree != null) return inTree;
            }
            var top = start as FrameworkElement;
            return top == null ? null : FindInTree(top, name);
        }

        static FrameworkElement FindInTree(FrameworkElement root, string name)
        {
            if (root.Name == name) return root;
            foreach (var child in root.VisualChildren)
            {
                var fe = child as FrameworkElement;
                if (fe == null || fe.TemplatedParent != root.TemplatedParent && fe.NameScope != null) continue;
                var found = FindInTree(fe, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Looks a resource up from this object through its parents to the application.</summary>
        internal static object FindResource(DependencyObject start, object key)
        {
            for (var d = start; d != null; d = d.InheritanceParent)
            {
                var fe = d as FrameworkElement;
                if (fe != null && fe.resources != null && fe.resources.Contains(key)) return fe.resources[key];
            }
            var app = Application.Current;
            if (app != null && app.Resources.Contains(key)) return app.Resources[key];
            return null;
        }
    }

    public enum HorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Stretch = 3
    }

    public enum VerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
        Stretch = 3
    }
}
