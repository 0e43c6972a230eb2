using System;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Player;
using System.ComponentModel;

namespace Obnoria.Model
{
    public class ItemMarker : Marker
    {
        /// <summary>
        /// Routed event indicating Marker has been clicked.
        /// </summary>
        public static event RoutedEventHandler MarkerClicked;

        public ItemBase Item
        {
            get { return (ItemBase)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Item.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(ItemBase), typeof(ItemMarker), new PropertyMetadata(null, OnItemChanged));

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemMarker)d).OnItemChanged(e);
        }

        protected virtual void OnItemChanged(DependencyPropertyChangedEventArgs e)
        {
            if (Item == null)
            {
                return;
            }

            //Get the simple class name
            String[] words = Item.GetType().FullName.Split('.');
            this.ItemType = words[words.Length-1];
        }


        [Description("Type of the item.")]
        public string ItemType
        {
            get { return (string)GetValue(ItemTypeProperty); }
            set { SetValue(ItemTypeProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ItemType.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemTypeProperty = DependencyProperty.Register("ItemType", typeof(string), typeof(ItemMarker), new PropertyMetadata("Not implemented"));



        public ItemMarker()
        {
            //Usually the item should be set, but we don't know it's naming..
            String[] words = this.GetType().FullName.Split('.');
            ItemType = words[words.Length-1];
        }

        #region Base overrides
        /// <summary>
        /// Method that is run when the marker icon is clicked.
        /// </summary>
        /// <param name="sender">Marker that was clicked.</param>
        public override void OnMarkerClicked(object sender)
        {
            ControlHelper.RaiseEvent(MarkerClicked, sender);
        }
        #endregion Base overrides
    }
}
