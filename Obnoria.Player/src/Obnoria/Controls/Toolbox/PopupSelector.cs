/*
 * Shows the current selection in a presenter and reveals a ListBox of choices while the pointer is
 * over the control, collapsing it when the pointer leaves. SelectedItem and ItemsSource are kept
 * in backing fields, so values set before the template exists are handed to the ListBox in
 * OnApplyTemplate. After that, the setters forward straight to the ListBox. When the ListBox
 * selection changes, its first added item becomes the selection and is shown in the presenter. The
 * event is then raised again with this control as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;

namespace Obnoria.Controls.Toolbox
{
    [
    TemplatePart(Name = PopupSelector.ElementName.CurrentItemPresenter, Type=typeof(ContentPresenter)),
    TemplatePart(Name = PopupSelector.ElementName.Selector, Type=typeof(ListBox)),
    TemplateVisualState(Name = PopupSelector.ExpandedStates.Expanded, GroupName = "ExpandedStates"),
    TemplateVisualState(Name = PopupSelector.ExpandedStates.Collapsed, GroupName = "ExpandedStates"),
    ]
    public class PopupSelector : Control
    {
        private class ElementName
        {
            public const string Selector = "Selector";
            public const string CurrentItemPresenter = "CurrentItemPresenter";
            public const string PopupToggler = "PopupToggler";
        }
        private static class ExpandedStates
        {
            public const string Expanded = "Expanded";
            public const string Collapsed = "Collapsed";
        }

        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Holds the selection even when no template has been applied. The setter does not touch
        /// the presenter; the presenter is refreshed through the ListBox's SelectionChanged
        /// handler.
        /// </summary>
        private object _selectedItem;
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                if (_selector != null)
                {
                    _selector.SelectedItem = _selectedItem;
                }
            }
        }

        /// <summary>
        /// Kept here so a source assigned before OnApplyTemplate is not lost; it is copied into the
        /// ListBox once the part is found.
        /// </summary>
        private IEnumerable _itemsSource;
        public IEnumerable ItemsSource
        {
            get
            {
                return _itemsSource;
            }
            set
            {
                _itemsSource = value;
                if (_selector != null)
                {
                    _selector.ItemsSource = _itemsSource;
                }
            }
        }

        private ListBox _selector;
        private ContentPresenter _currentItem;
        /// <summary>
        /// Template parts are looked up by name with "as", so a template that lacks a part leaves
        /// the matching field null rather than throwing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _currentItem = GetTemplateChild(ElementName.CurrentItemPresenter) as ContentPresenter;
            _selector = GetTemplateChild(ElementName.Selector) as ListBox;
            if (_selector != null)
            {
                // ItemsSource is assigned before SelectedItem so the item being selected is
                // already in the list; in the reverse order the ListBox would have nothing to
                // match it against.
                _selector.ItemsSource = ItemsSource;
                _selector.SelectedItem = SelectedItem;
                _selector.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(_selector_SelectionChanged);
            }

            if (_currentItem != null)
            {
                _currentItem.Content = SelectedItem;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Hovering switches to the Expanded state; true plays the template's visual
            // transitions instead of jumping straight to the state.
            VisualStateManager.GoToState(this, ExpandedStates.Expanded, true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, ExpandedStates.Collapsed, true);
        }

        private void _toggler_Click(object sender, RoutedEventArgs e)
        {
        }

        private void _selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is kept; a change that adds nothing, such as clearing the
            // selection, sets the selection to null.
            _selectedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
            if (_currentItem != null)
            {
                _currentItem.Content = _selectedItem;
            }
            if (SelectionChanged != null)
            {
                SelectionChanged(this, e);
            }
        }

    }
}
