// Stand-in for Silverlight's Control, ContentControl, ContentPresenter and UserControl
// (System.Windows.Controls): a control's template comes from its Style or, by DefaultStyleKey,
// from Themes/generic.xaml in the assembly of its type; it is built when the control joins the
// live tree (or ApplyTemplate is called), then OnApplyTemplate runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(null, (d, e) => ((Control)d).TemplateChanged()));
        /// <summary>
        /// A plain property with no inheritance here, whereas Silverlight also treats a control as
        /// disabled when its parent control is disabled and raises IsEnabledChanged.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true));

        FrameworkElement templateRoot;
        bool defaultStyleApplied;

        public ControlTemplate Template
        {
            get { return (ControlTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>The key of the control's style in its assembly's Themes/generic.xaml.</summary>
        protected object DefaultStyleKey { get; set; }

        internal FrameworkElement TemplateRoot
        {
            get { return templateRoot; }
        }

        /// <summary>Where a control without a template keeps its visual states (a UserControl's content).</summary>
        internal virtual FrameworkElement ContentRoot
        {
            get { return null; }
        }

        public bool ApplyTemplate()
        {
            ApplyDefaultStyle();
            if (templateRoot != null || Template == null) return false;
            templateRoot = Template.Build(this);
            if (templateRoot == null) return false;
            // as in the plug-in, the template's own controls get their templates after OnApplyTemplate
            AddChild(templateRoot, false);
            OnApplyTemplate();
            if (IsLoaded) templateRoot.Attach();
            return true;
        }

        void TemplateChanged()
        {
            if (templateRoot != null)
            {
                RemoveChild(templateRoot);
                templateRoot = null;
            }
            if (IsLoaded) ApplyTemplate();
        }

        void ApplyDefaultStyle()
        {
            if (defaultStyleApplied) return;
            defaultStyleApplied = true;
            var key = DefaultStyleKey as Type;
            if (key == null) return;
            var style = Themes.StyleFor(key);
            if (style != null) SetStyleValues(style, true);
        }

        internal override void OnAttaching()
        {
            ApplyTemplate();
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (templateRoot == null || templateRoot.NameScope == null) return null;
            object found;
            return templateRoot.NameScope.TryGetValue(childName, out found) ? found as DependencyObject : null;
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (templateRoot != null) yield return templateRoot;
            }
        }

        /// <summary>
        /// Always reports success, unlike Silverlight, where Focus returns false when the control
        /// cannot take focus (for example, when it is disabled, hidden or not a tab stop).
        /// </summary>
        public bool Focus()
        {
            Silverlight.Hosting.Input.SetFocus(this);
            return true;
        }

        protected virtual void OnMouseEnter(MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(MouseEventArgs e)
        {
        }

        protected virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        protected virtual void OnLostFocus(RoutedEventArgs e)
        {
        }

        internal override void OnMouseEnterCore(MouseEventArgs e)
        {
            OnMouseEnter(e);
        }

        internal override void OnMouseLeaveCore(MouseEventArgs e)
        {
            OnMouseLeave(e);
        }

        internal override void OnGotFocusCore(RoutedEventArgs e)
        {
            OnGotFocus(e);
        }

        internal override void OnLostFocusCore(RoutedEventArgs e)
        {
            OnLostFocus(e);
        }
    }

    /// <summary>The styles in each assembly's Themes/generic.xaml, read once per assembly.</summary>
    internal static class Themes
    {
        static readonly Dictionary<Assembly, ResourceDictionary> read = new Dictionary<Assembly, ResourceDictionary>();

        public static Style StyleFor(Type key)
        {
            var assembly = key.Assembly;
            ResourceDictionary dictionary;
            lock (read)
            {
                if (!read.TryGetValue(assembly, out dictionary))
                    read[assembly] = dictionary = XamlReaderContext.LoadGenericTheme(assembly);
            }
            return dictionary == null ? null : dictionary[key] as Style;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).ContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), new PropertyMetadata(null, (d, e) => ((ContentControl)d).ShowWithoutTemplate()));

        ContentPresenter implicitPresenter;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        void ContentChanged(object oldContent, object newContent)
        {
            ShowWithoutTemplate();
            OnContentChanged(oldContent, newContent);
        }

        /// <summary>A content control without a template (once its default style is in) shows its content as a ContentPresenter would.</summary>
        void ShowWithoutTemplate()
        {
            if (!IsLoaded || Template != null) return;
            if (implicitPresenter == null)
            {
                implicitPresenter = new ContentPresenter();
                implicitPresenter.Owner = this;
                AddChild(implicitPresenter);
            }
            implicitPresenter.Show(Content, ContentTemplate);
        }

        internal override void OnAttaching()
        {
            base.OnAttaching();
            ShowWithoutTemplate();
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (implicitPresenter != null) yield return implicitPresenter;
            }
        }
    }

    /// <summary>Shows a content: an element as it is, else its data template or its text.</summary>
    [ContentProperty("Content")]
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Refresh()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Refresh()));

        FrameworkElement child;
        object shownContent;
        DataTemplate shownTemplate;
        bool followingParent;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>The content control that shows its content through this presenter.</summary>
        internal ContentControl Owner { get; set; }

        internal override void OnAttaching()
        {
            // in a content control's template, an unset presenter shows the control's content
            var parent = TemplatedParent as ContentControl;
            if (parent != null && !followingParent && ReadLocalValue(ContentProperty) == DependencyProperty.UnsetValue)
            {
                followingParent = true;
                SetBinding(ContentProperty, new Data.Binding("Content") { RelativeSource = new Data.RelativeSource(Data.RelativeSourceMode.TemplatedParent) });
                if (ReadLocalValue(ContentTemplateProperty) == DependencyProperty.UnsetValue)
                    SetBinding(ContentTemplateProperty, new Data.Binding("ContentTemplate") { RelativeSource = new Data.RelativeSource(Data.RelativeSourceMode.TemplatedParent) });
            }
            Refresh();
        }

        void Refresh()
        {
            if (Owner == null) Show(Content, ContentTemplate);
        }

        internal void Show(object content, DataTemplate template)
        {
            if (child != null && ReferenceEquals(content, shownContent) && template == shownTemplate) return;
            shownContent = content;
            shownTemplate = template;
            if (child != null)
            {
                if (child.Parent == this) RemoveChild(child);
                child = null;
            }
            if (content == null && template == null) return;
            var element = content as FrameworkElement;
            if (element != null)
            {
                child = element;
                // An element that already has a parent is taken from it here, unlike Silverlight,
                // which throws InvalidOperationException when an element that is already the child
                // of another element is added.
                var parent = element.Parent as FrameworkElement;
                if (parent is Panel) ((Panel)parent).Children.Remove(element);
                else if (parent != null) parent.RemoveChild(element);
            }
            else if (template != null)
            {
                child = template.Build(null);
                if (child != null) child.DataContext = content;
            }
            else
            {
                child = new TextBlock { Text = Convert.ToString(content, System.Globalization.CultureInfo.CurrentCulture) };
            }
            if (child != null) AddChild(child);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (child != null) yield return child;
            }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(null, (d, e) => ((UserControl)d).ContentChanged((UIElement)e.OldValue, (UIElement)e.NewValue)));

        public UIElement Content
        {
            get { return (UIElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        void ContentChanged(UIElement old, UIElement now)
        {
            if (old != null) RemoveChild(old);
            if (now != null) AddChild(now);
        }

        internal override FrameworkElement ContentRoot
        {
            get { return Content as FrameworkElement; }
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (Content != null) yield return Content;
            }
        }
    }
}
