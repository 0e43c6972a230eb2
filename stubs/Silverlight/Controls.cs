// Stand-in for Silverlight's input controls (System.Windows.Controls): buttons and toggles
// (clicked by the host), text and password boxes (typed into by the host), items controls with
// item templates, list and combo boxes with selection, tool tips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Only the added items are carried here. Silverlight's SelectionChangedEventArgs also has
        /// RemovedItems, and its constructor takes the removed list before the added one.
        /// </summary>
        public SelectionChangedEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).RaiseTextChanged()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), null);

        public string Text
        {
            get { return (string)GetValue(TextProperty) ?? ""; }
            set { SetValue(TextProperty, value ?? ""); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public event TextChangedEventHandler TextChanged;

        void RaiseTextChanged()
        {
            var handler = TextChanged;
            if (handler != null) handler(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", (d, e) => ((PasswordBox)d).RaisePasswordChanged()));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public event RoutedEventHandler PasswordChanged;

        void RaisePasswordChanged()
        {
            var handler = PasswordChanged;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    public class RadioButton : ToggleButton
    {
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButton), null);

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>A radio button is checked, not toggled; the others of its group are cleared.</summary>
        protected internal override void OnToggle()
        {
            IsChecked = true;
        }

        internal override void OnCheckedChanged(bool? now)
        {
            if (now != true) return;
            var scope = GroupName == null ? Parent as FrameworkElement : Silverlight.Hosting.Screen.RootOf(this);
            if (scope == null) return;
            foreach (var other in Silverlight.Hosting.Screen.Descendants(scope).OfType<RadioButton>())
                if (other != this && other.GroupName == GroupName && (GroupName != null || other.Parent == Parent))
                    other.IsChecked = false;
        }
    }

    public class ItemCollection : ObservableCollection<object>
    {
    }

    public sealed class ItemsPanelTemplate : FrameworkTemplate
    {
    }

    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).ItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Regenerate()));
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        readonly List<DependencyObject> containers = new List<DependencyObject>();
        Panel itemsHost;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) =>
            {
                // While ItemsSource is set, changes to Items are silently ignored. Silverlight
                // instead throws when Items is changed while an ItemsSource is in use.
                if (ItemsSource == null) ItemsChangedCore(e);
            };
        }

        public ItemCollection Items { get; private set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        /// <summary>The items shown: the source's, else the ones added.</summary>
        internal IList<object> ShownItems
        {
            get { return ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items.ToList(); }
        }

        void ItemsSourceChanged(IEnumerable old, IEnumerable now)
        {
            var oldNotify = old as INotifyCollectionChanged;
            if (oldNotify != null) oldNotify.CollectionChanged -= SourceCollectionChanged;
            var notify = now as INotifyCollectionChanged;
            if (notify != null) notify.CollectionChanged += SourceCollectionChanged;
            ItemsChangedCore(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ItemsChangedCore(e);
        }

        void ItemsChangedCore(NotifyCollectionChangedEventArgs e)
        {
            Regenerate();
            OnItemsChanged(e);
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var presenter = element as ContentPresenter;
            var control = element as ContentControl;
            if (presenter != null)
            {
                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = Display(item);
            }
            else if (control != null && !ReferenceEquals(control, item))
            {
                if (ItemTemplate != null) control.ContentTemplate = ItemTemplate;
                control.Content = Display(item);
                control.DataContext = item;
            }
        }

        object Display(object item)
        {
            if (string.IsNullOrEmpty(DisplayMemberPath) || item == null || ItemTemplate != null) return item;
            // Only a single property name is looked up, by reflection. A dotted binding path,
            // which Silverlight accepts here, is not followed, and a missing property leaves the
            // item itself shown.
            var pi = item.GetType().GetProperty(DisplayMemberPath);
            return pi == null ? item : pi.GetValue(item, null);
        }

        internal IList<DependencyObject> Containers
        {
            get { return containers; }
        }

        /// <summary>Makes a container per item and puts them in the items panel.</summary>
        internal void Regenerate()
        {
            var host = ItemsHost;
            foreach (var c in containers)
            {
                if (host != null && c is UIElement) host.Children.Remove((UIElement)c);
            }
            // Every change drops and rebuilds all containers. A container therefore never survives
            // an add or remove, as it can in Silverlight.
            containers.Clear();
            foreach (var item in ShownItems)
            {
                DependencyObject container;
                if (IsItemItsOwnContainerOverride(item)) container = (DependencyObject)item;
                else container = GetContainerForItemOverride();
                PrepareContainerForItemOverride(container, item);
                containers.Add(container);
                if (host != null && container is UIElement) host.Children.Add((UIElement)container);
            }
        }

        /// <summary>The panel that holds the containers: the template's ItemsPresenter panel, else an own one.</summary>
        Panel ItemsHost
        {
            get
            {
                if (itemsHost != null) return itemsHost;
                if (TemplateRoot == null && Template != null) return null;
                var presenter = TemplateRoot == null ? null : Silverlight.Hosting.Screen.Descendants(TemplateRoot).OfType<ItemsPresenter>().FirstOrDefault();
                itemsHost = ItemsPanel != null ? (Panel)ItemsPanel.Build(null) : new StackPanel();
                itemsHost.IsItemsHost = true;
                if (presenter != null) presenter.SetPanel(itemsHost);
                else if (TemplateRoot == null) AddChild(itemsHost);
                else if (TemplateRoot is Panel && ((Panel)TemplateRoot).IsItemsHost) itemsHost = (Panel)TemplateRoot;
                else AddChild(itemsHost);
                return itemsHost;
            }
        }

        internal override void OnAttaching()
        {
            base.OnAttaching();
            if (itemsHost == null) Regenerate();
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (TemplateRoot != null) yield return TemplateRoot;
                else if (itemsHost != null) yield return itemsHost;
            }
        }
    }

    /// <summary>In an items control's template: where the items panel goes.</summary>
    public sealed class ItemsPresenter : FrameworkElement
    {
        Panel panel;

        internal void SetPanel(Panel p)
        {
            if (panel != null) RemoveChild(panel);
            panel = p;
            AddChild(p);
        }

        internal override IEnumerable<UIElement> VisualChildren
        {
            get
            {
                if (panel != null) yield return panel;
            }
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), new PropertyMetadata(false, (d, e) => ((ListBoxItem)d).SelectedChanged((bool)e.NewValue)));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        internal Selector Owner { get; set; }

        void SelectedChanged(bool selected)
        {
            if (Owner != null) Owner.ContainerSelected(this, selected);
        }

        /// <summary>A click on the item selects it.</summary>
        internal override void OnMouseLeftButtonUpCore(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUpCore(e);
            IsSelected = true;
        }
    }

    public class ComboBoxItem : ListBoxItem
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    using System.Windows.Controls;

    /// <summary>
    /// This stub has no ClickMode or Command, which Silverlight's ButtonBase has.
    /// </summary>
    public abstract class ButtonBase : ContentControl
    {

        public event RoutedEventHandler Click;

        /// <summary>The host's click: the button's own handling, then Click.</summary>
        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void PerformClick()
        {
            if (!IsEnabled) return;
            OnClick();
        }

        /// <summary>A button takes the release of the mouse button: it goes no further up the tree.</summary>
        internal override void OnMouseLeftButtonUpCore(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUpCore(e);
            e.Handled = true;
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).OnCheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected internal virtual void OnToggle()
        {
            // The value only goes between checked and unchecked, and null turns unchecked. There
            // is no IsThreeState, which in Silverlight lets a click pass through null.
            IsChecked = IsChecked == false;
        }

        internal virtual void OnCheckedChanged(bool? now)
        {
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).SelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).SelectedIndexChanged((int)e.NewValue)));

        bool syncing;

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        void SelectedIndexChanged(int index)
        {
            if (syncing) return;
            var items = ShownItems;
            SelectedItem = index >= 0 && index < items.Count ? items[index] : null;
        }

        void SelectedItemChanged(object old, object now)
        {
            if (syncing) return;
            syncing = true;
            try
            {
                var items = ShownItems;
                int index = now == null ? -1 : items.IndexOf(now);
                if (now != null && index < 0)
                {
                    SelectedItem = old;
                    return;
                }
                SelectedIndex = index;
                for (int i = 0; i < Containers.Count; i++)
                {
                    var item = Containers[i] as ListBoxItem;
                    if (item != null) item.IsSelected = i == index;
                }
            }
            finally
            {
                syncing = false;
            }
            OnSelectionChanged(new SelectionChangedEventArgs(now == null ? new object[0] : new[] { now }) { OriginalSource = this });
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null) handler(this, e);
        }

        internal void ContainerSelected(ListBoxItem container, bool selected)
        {
            if (syncing || !selected) return;
            int i = Containers.IndexOf(container);
            if (i >= 0) SelectedItem = ShownItems[i];
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ListBoxItem;
            if (container != null)
            {
                container.Owner = this;
                container.IsSelected = Equals(item, SelectedItem) && item != null;
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedItem != null && !ShownItems.Contains(SelectedItem)) SelectedItem = null;
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Only single selection is supported. There is no SelectionMode or SelectedItems, both of
    /// which Silverlight's ListBox has.
    /// </summary>
    public class ListBox : Selector
    {
    }

    /// <summary>
    /// This stub has no drop-down part and no IsDropDownOpen. Items are selected the same way as in
    /// a list box.
    /// </summary>
    public class ComboBox : Selector
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboBoxItem();
        }
    }

    public static class ToolTipService
    {
        /// <summary>
        /// Only the attached property is registered. There are no GetToolTip and SetToolTip
        /// accessors as in Silverlight.
        /// </summary>
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);
    }
}
