// Stand-in for Silverlight's input controls (System.Windows.Controls): buttons and toggles
// (clicked by the host), text and password boxes (typed into by the host), items controls with
// item templates, list and combo boxes with selection, range controls, tool tips.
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
    public enum ClickMode
    {
        Release = 0,
        Press = 1,
        Hover = 2
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", (d, e) => ((TextBox)d).RaiseTextChanged()));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), null);
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBox), null);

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

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public string SelectedText { get { return ""; } }

        public event TextChangedEventHandler TextChanged;

        public void SelectAll()
        {
        }

        public void Select(int start, int length)
        {
        }

        void RaiseTextChanged()
        {
            var handler = TextChanged;
            if (handler != null) handler(this, new TextChangedEventArgs { OriginalSource = this });
        }
    }

    public sealed class PasswordBox : Control
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(PasswordBox), new PropertyMetadata("", (d, e) => ((PasswordBox)d).RaisePasswordChanged()));
        public static readonly DependencyProperty PasswordCharProperty = DependencyProperty.Register("PasswordChar", typeof(char), typeof(PasswordBox), new PropertyMetadata('●'));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(PasswordBox), null);

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value ?? ""); }
        }

        public char PasswordChar
        {
            get { return (char)GetValue(PasswordCharProperty); }
            set { SetValue(PasswordCharProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public event RoutedEventHandler PasswordChanged;

        public void SelectAll()
        {
        }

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
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(Uri), typeof(HyperlinkButton), null);
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.Register("TargetName", typeof(string), typeof(HyperlinkButton), null);

        public Uri NavigateUri
        {
            get { return (Uri)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (NavigateUri != null) Silverlight.Hosting.BrowserPage.Current.Record("window.open", NavigateUri.OriginalString, TargetName ?? "");
        }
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
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);

        readonly List<DependencyObject> containers = new List<DependencyObject>();
        Panel itemsHost;

        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) =>
            {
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

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { SetValue(ItemContainerStyleProperty, value); }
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
            if (ItemContainerStyle != null && element is FrameworkElement && ((FrameworkElement)element).Style == null)
                ((FrameworkElement)element).Style = ItemContainerStyle;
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

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        object Display(object item)
        {
            if (string.IsNullOrEmpty(DisplayMemberPath) || item == null || ItemTemplate != null) return item;
            var pi = item.GetType().GetProperty(DisplayMemberPath);
            return pi == null ? item : pi.GetValue(item, null);
        }

        internal IList<DependencyObject> Containers
        {
            get { return containers; }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return new ItemContainerGenerator(this); }
        }

        /// <summary>Makes a container per item and puts them in the items panel.</summary>
        internal void Regenerate()
        {
            var host = ItemsHost;
            foreach (var c in containers)
            {
                if (host != null && c is UIElement) host.Children.Remove((UIElement)c);
            }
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

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int i = owner.ShownItems.IndexOf(item);
            return ContainerFromIndex(i);
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return owner.Containers.IndexOf(container);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int i = IndexFromContainer(container);
            return i < 0 ? null : owner.ShownItems[i];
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

    public enum SelectionMode
    {
        Single = 0,
        Multiple = 1,
        Extended = 2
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

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), null);
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);

        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetValue(ClickModeProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public bool IsPressed { get; private set; }
        public bool IsMouseOver { get; private set; }
        public bool IsFocused { get; private set; }

        public event RoutedEventHandler Click;

        /// <summary>The host's click: the button's own handling, then Click, then its command.</summary>
        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        }

        internal void PerformClick()
        {
            if (!IsEnabled) return;
            OnClick();
        }

        /// <summary>A button takes the presses of the mouse button: they go no further up the tree.</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = true;
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, (d, e) => ((ToggleButton)d).CheckedChanged((bool?)e.NewValue)));
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register("IsThreeState", typeof(bool), typeof(ToggleButton), null);

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected internal virtual void OnToggle()
        {
            IsChecked = IsChecked == true ? (IsThreeState ? (bool?)null : false) : IsChecked == null ? false : true;
        }

        internal virtual void OnCheckedChanged(bool? now)
        {
        }

        void CheckedChanged(bool? now)
        {
            OnCheckedChanged(now);
            var handler = now == true ? Checked : now == false ? Unchecked : Indeterminate;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(null, (d, e) => ((Selector)d).SelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, (d, e) => ((Selector)d).SelectedIndexChanged((int)e.NewValue)));
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(Selector), null);
        public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(Selector), null);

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

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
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
                SelectedValue = now == null || string.IsNullOrEmpty(SelectedValuePath) ? now : now.GetType().GetProperty(SelectedValuePath).GetValue(now, null);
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
            OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old }, now == null ? new object[0] : new[] { now }) { OriginalSource = this });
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

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase), new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).OnValueChanged((double)e.OldValue, (double)e.NewValue)));
        public static readonly DependencyProperty SmallChangeProperty = DependencyProperty.Register("SmallChange", typeof(double), typeof(RangeBase), new PropertyMetadata(0.1));
        public static readonly DependencyProperty LargeChangeProperty = DependencyProperty.Register("LargeChange", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            var handler = ValueChanged;
            if (handler != null) handler(this, new RoutedPropertyChangedEventArgs<double>(oldValue, newValue) { OriginalSource = this });
        }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Controls.Primitives;

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public IList SelectedItems
        {
            get { return SelectedItem == null ? new List<object>() : new List<object> { SelectedItem }; }
        }

        public void ScrollIntoView(object item)
        {
        }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox), null);

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ComboBoxItem();
        }
    }

    public class Slider : RangeBase
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(Slider), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool IsDirectionReversed { get; set; }
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    public class ToolTip : ContentControl
    {
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);

        public static object GetToolTip(DependencyObject element) { return element.GetValue(ToolTipProperty); }
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
    }
}

namespace System.Windows
{
    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }
}
