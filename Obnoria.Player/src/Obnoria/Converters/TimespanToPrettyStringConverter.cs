/*
 * Builds a readable phrase from a TimeSpan's day, hour and minute parts, using strings from one
 * resource manager shared by every instance. Each nonzero part becomes one entry, and the entries
 * are joined with commas, with the resource word And before the last one. Seconds are ignored, so
 * a span under one minute gives an empty string.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.CommonResources;

namespace Obnoria.Converters
{
    public class TimespanToPrettyStringConverter : IValueConverter
    {
        private static ResourceManager _rm = new ResourceManager(typeof(Obnoria.CommonResources.Resources.PlayerStrings));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Any non-null value that is not a TimeSpan throws InvalidCastException here.
            TimeSpan duration = (TimeSpan) value;

            Collection<string> parts = new Collection<string>();

            if(duration.Days > 0)
            {
                if (duration.Days > 1)
                {
                    // A count above one is written as the number followed directly by the resource
                    // text, with nothing between them, while a count of exactly one uses its own
                    // resource entry.
                    parts.Add(duration.Days + _rm.GetString("Days"));
                }
                else
                {
                    parts.Add(_rm.GetString("One_day"));
                }
            }

            if(duration.Hours > 0)
            {
                if (duration.Hours > 1)
                {
                    parts.Add(duration.Hours + _rm.GetString("Hours"));
                }
                else
                {
                    parts.Add(_rm.GetString("One_hour"));
                }

            }
            if(duration.Minutes > 0)
            {
                if (duration.Minutes > 1)
                {
                    parts.Add(duration.Minutes + _rm.GetString("Minutes"));
                }
                else
                {
                    parts.Add(_rm.GetString("One_Minute"));
                }
               
            }

            string lastPart = "";

            // With 2 days, 1 hour and 5 minutes there are three parts: the minutes part is split
            // off here, leaving the day and hour parts joined by a comma, and And plus the minutes
            // text is appended.
            if(parts.Count > 1)
            {
                int lastIndex = parts.Count - 1;

                lastPart = " " + _rm.GetString("And") + " " + parts[lastIndex];

                parts.RemoveAt(lastIndex);
            }

            string firstParts = "";
            for (int i = 0; i < parts.Count; i++)
            {
                firstParts += parts[i] + (i < parts.Count - 1 ? ", " : "");
            }

            return firstParts + lastPart;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
