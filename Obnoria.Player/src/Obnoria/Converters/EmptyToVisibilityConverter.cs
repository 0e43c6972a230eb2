/*
 * Maps a bound value to one of two configurable Visibility values depending only on whether it is
 * empty (null, or an empty string). Both properties default to Visible, the enum's zero value, until
 * set in XAML, and the converter only converts one way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obnoria.Converters
{
	public class EmptyToVisibilityConverter : IValueConverter
	{
		public Visibility EmptyVisibility { get; set; }
		public Visibility NotEmptyVisibility { get; set; }

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || value as string == string.Empty)
			{
				return this.EmptyVisibility;
			}
			else
			{
				return this.NotEmptyVisibility;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
