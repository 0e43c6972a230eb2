/*
 * Keeps the current culture and exposes one shared PlayerStrings instance for binding. Setting
 * Culture switches the thread cultures, runs the two hooks around storing the value, then
 * announces PlayerStrings so bindings re-read it.
 */
using System;
using System.Globalization;
using System.Threading;
using Obnoria.CommonResources.Resources;

namespace Obnoria.CommonResources
{
	public class ResourceWrapper : ViewModelBase
	{
		private CultureInfo _culture;
		private static readonly PlayerStrings playerStrings = new PlayerStrings();

		public PlayerStrings PlayerStrings
		{
			get { return playerStrings; }
		}

		public CultureInfo Culture
		{
			get { return _culture; }
			set
			{
				// A null or equal culture is ignored, and no notice is raised.
				if (value != null && (_culture == null || !_culture.Equals(value)))
				{
					try
					{
						Thread.CurrentThread.CurrentCulture = value;
						Thread.CurrentThread.CurrentUICulture = value;
						OnCultureChanging(value);
						_culture = value;
						OnCultureChanged();
					}
					finally
					{
						// Raised even if a hook throws, though _culture stays unchanged when
						// OnCultureChanging throws.
						OnPropertyChanged("PlayerStrings");
					}
				}
			}
		}

		protected virtual void OnCultureChanging(CultureInfo value)
		{
		}

		protected virtual void OnCultureChanged()
		{
		}
	}
}
