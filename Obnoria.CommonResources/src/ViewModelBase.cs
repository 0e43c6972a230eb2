/*
 * Base class that raises PropertyChanged for a named property when subclasses call
 * OnPropertyChanged.
 */
namespace Obnoria.CommonResources
{
	using System;
	using System.ComponentModel;

	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The local copy keeps the null check and the call on the same delegate.
			var handler = PropertyChanged;
			// Any ArgumentOutOfRangeException thrown by a handler is swallowed here.
			try
			{
				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(propertyName));
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
		}
	}
}
