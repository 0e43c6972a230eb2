/*
 * Maps a bound value to one of two configurable Visibility values depending only on whether it is
 * null. Both properties default to Visible, the enum's zero value, until set in XAML, and the
 * converter only converts one way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obnoria.Converters
{
	public class NullToVisibilityConverter : IValueConverter
	{
		public Visibility NullVisibility { get; set; }
		public Visibility NotNullVisibility { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return this.NullVisibility;
			}
			else
			{
				return this.NotNullVisibility;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
