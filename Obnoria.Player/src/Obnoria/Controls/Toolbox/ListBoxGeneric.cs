/*
 * Turns the list box's protected item-change notification into a public ItemsChanged event, so
 * outside code can react to items being added, removed or reset without subclassing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.Windows.Interactivity;

namespace Obnoria.Controls.Toolbox
{
  public class ListBoxGeneric : ListBox
  {
    public delegate void ItemsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
    private ItemsChangedEventHandler myItemsChanged;
	  
    public ListBoxGeneric() : base()
    {}


    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
      base.OnItemsChanged(e);

      // The event is raised only after the base list box has handled the change, so handlers see
      // the updated item collection.
      OnItemsChangedEvent(e);
    }
	
    public event ItemsChangedEventHandler ItemsChanged
    {
      add { myItemsChanged += value; }
      remove { myItemsChanged -= value; }
    }

    private void OnItemsChangedEvent(NotifyCollectionChangedEventArgs e)
    {
      if (myItemsChanged != null)
      {
        myItemsChanged(this, e);
      }
    }
  }
}
