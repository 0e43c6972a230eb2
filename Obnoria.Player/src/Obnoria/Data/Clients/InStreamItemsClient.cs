/*
 * Turns changes to a shared collection of streamed XML elements into item-added and item-removed
 * notifications. Each element is parsed through the ParseItem hook, and elements that parse to
 * null are skipped. Refresh re-announces every current element as a removal followed by an
 * addition. OnCollectionChanged handles Add, Remove and Replace actions as they arrive.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Model;
using Obnoria.Model.Helpers;
using Obnoria.Data.Mappers;

namespace Obnoria.Data.Clients
{
    /// <summary>
    /// T is limited to ItemBase types, and subclasses only supply the XML-to-item parsing.
    /// </summary>
    public abstract class InStreamItemsClientBase<T> : InStreamDataClient<T> where T:ItemBase
    {
        //constructors
        public InStreamItemsClientBase(ObservableCollection<XElement> inStreamData)
            : base(inStreamData)
        {
        }

        //methods
        public void Refresh()
        {
            // Each element is reported as removed and then added again, so listeners replace any
            // copy they already hold with the freshly parsed item.
            T item;
            foreach (XElement element in InStreamData)
            {
                item = ParseItem(element);
                if (item != null)
                {
                    OnItemRemoved(item);
                    OnItemAdded(item);
                }
            }
        }

        /// <summary>
        /// Removals are reported using an item parsed again from the old element, not an instance
        /// that was stored earlier.
        /// </summary>
        protected override void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            T oldItem;
            T item;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (XElement element in e.NewItems)
                    {
                        item = ParseItem(element);
                        if (item != null)
                        {
                            OnItemAdded(item);
                        }
                    }                    
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (XElement element in e.OldItems)
                    {
                        item = ParseItem(element);
                        if (item != null)
                        {
                            OnItemRemoved(item);
                        }
                    }
                    break;
                // Old items are reported as removed before the new ones are added, so a replaced
                // element never has two versions reported at once.
                case NotifyCollectionChangedAction.Replace:
                    foreach (XElement element in e.OldItems)
                    {
                        oldItem = ParseItem(element);
                        if (oldItem != null)
                        {
                            OnItemRemoved(oldItem);
                        }
                    }
                    foreach (XElement element in e.NewItems)
                    {
                        item = ParseItem(element);
                        if (item != null)
                        {
                            OnItemAdded(item);
                        }
                    }
                    break;
                // Reset and Move actions raise no notifications.
                default:
                    break;
            } 
        }

        /// <summary>
        /// Returns null for elements that should be ignored, and callers then raise no notification
        /// for them.
        /// </summary>
        protected abstract T ParseItem(XElement element);
    }

    class InStreamItemsClient:InStreamItemsClientBase<Item>
    {
        //constructors
        public InStreamItemsClient(ObservableCollection<XElement> inStreamData)
            : base(inStreamData) {
        }

        //methods
        protected override Item ParseItem(XElement element)
        {
            // Parsing is delegated entirely to ItemsMapper's in-stream envelope parser.
            return ItemsMapper.ParseItemInstreamEnvelope(element);
        }
    }
}
