/*
 * Forgiving conversions from strings, XML attributes and XML elements into typed values, returning
 * the caller's default instead of throwing when the input is missing, blank or unparseable. For
 * each type the string overload does the work, and the XAttribute and XElement overloads only
 * guard against null before passing Value on. The class also converts Java epoch milliseconds,
 * parses hex colours and recognises smooth-streaming URLs. Two number formats built once in the
 * static constructor let ParseDouble accept either decimal separator.
 */
using System;
using System.Xml.Linq;
using System.Windows.Media;
using Obnoria.Model;
using System.Globalization;

namespace Obnoria.Data
{
	public static class ParseUtility
	{
        /// <summary>
        /// Copies of the current UI culture's number format that differ only in the decimal
        /// separator; ParseDouble chooses between them per value.
        /// </summary>
        private static NumberFormatInfo dotFormat;
        private static NumberFormatInfo commaFormat;

        static ParseUtility()
        {
            // Cloning gives writable copies, so changing the separator does not alter the
            // culture's own format.
            dotFormat = (NumberFormatInfo)CultureInfo.CurrentUICulture.NumberFormat.Clone();
            commaFormat = (NumberFormatInfo)CultureInfo.CurrentUICulture.NumberFormat.Clone();

            dotFormat.NumberDecimalSeparator = ".";
            commaFormat.NumberDecimalSeparator = ",";
        }

        #region ParseString

        #region ParseString(string pValue, string pDefaultValue)
		/// <summary>
		/// Null, empty and whitespace-only values fall back to the default; any other value is
		/// returned untrimmed, so "  a " keeps its spaces.
		/// </summary>
		public static string ParseString(this string pValue, string pDefaultValue)
		{
			if (pValue == null || pValue.Trim() == string.Empty)
			{
				return pDefaultValue;
			}

			return pValue;
		}
		#endregion

		#region ParseString(XAttribute pAttribute, string pDefaultValue)
		public static string ParseString(XAttribute pAttribute, string pDefaultValue)
		{
			if (pAttribute == null || pAttribute.Value == null)
			{
				return pDefaultValue;
			}

			return ParseString(pAttribute.Value, pDefaultValue);
		}
		#endregion

		#region ParseString(XElement pElement, string pDefaultValue)
		/// <summary>
		/// XElement.Value is the concatenated text of all descendant nodes, so nested markup is
		/// flattened before the check.
		/// </summary>
		public static string ParseString(XElement pElement, string pDefaultValue = "")
		{
			if (pElement == null || pElement.Value == null)
			{
				return pDefaultValue;
			}

			return ParseString(pElement.Value, pDefaultValue);
		}
		#endregion

        #endregion

        #region ParseInt

        #region ParseInt(string pValue, int pDefaultValue)
		/// <summary>
		/// The text is trimmed and then parsed with the current culture; out-of-range text such as
		/// "3000000000", and decimals such as "1.5", throw and fall back to the default.
		/// </summary>
		public static int ParseInt(this string pValue, int pDefaultValue)
		{
			if (pValue == null || pValue.Trim() == string.Empty)
			{
				return pDefaultValue;
			}

			try
			{
                return int.Parse(pValue.Trim());
			}
			catch
			{
				return pDefaultValue;
			}
		}
		#endregion

		#region ParseInt(XAttribute pAttribute, int pDefaultValue)
		public static int ParseInt(XAttribute pAttribute, int pDefaultValue)
		{
			if (pAttribute == null || pAttribute.Value == null)
			{
				return pDefaultValue;
			}

			return ParseInt(pAttribute.Value, pDefaultValue);
		}
		#endregion

		#region ParseInt(XElement pElement, int pDefaultValue)
		public static int ParseInt(XElement pElement, int pDefaultValue = 0)
		{
			if (pElement == null || pElement.Value == null)
			{
				return pDefaultValue;
			}

			return ParseInt(pElement.Value, pDefaultValue);
		}
		#endregion

        #endregion

        #region ParseLong

        #region ParseLong(string pValue, long pDefaultValue)
        /// <summary>
        /// TryParse reports failure instead of throwing, so bad or out-of-range text returns the
        /// default without reaching the catch.
        /// </summary>
        public static long ParseLong(string pValue, long pDefaultValue)
        {
            if (pValue == null || pValue.Trim() == string.Empty)
            {
                return pDefaultValue;
            }

            try
            {
                string str = pValue.Trim();
                long ret;
            
                if (long.TryParse(str, out ret))
                {
                    return ret;
                }
                else
                {
                    return pDefaultValue;
                }

            }
            catch
            {
                return pDefaultValue;
            }
        }
        #endregion

        #region ParseLong(XAttribute pAttribute, long pDefaultValue)
        public static long ParseLong(XAttribute pAttribute, long pDefaultValue)
        {
            if (pAttribute == null || pAttribute.Value == null)
            {
                return pDefaultValue;
            }

            return ParseLong(pAttribute.Value, pDefaultValue);
        }
        #endregion

        #region ParseLong(XElement pElement, long pDefaultValue)
        public static long ParseLong(XElement pElement, long pDefaultValue = 0)
        {
            if (pElement == null || pElement.Value == null)
            {
                return pDefaultValue;
            }

            return ParseLong(pElement.Value, pDefaultValue);
        }
        #endregion

        #endregion

        #region ParseDouble

        #region ParseDouble(string pValue, double pDefaultValue)
        /// <summary>
        /// The separator is chosen by which one appears, checking the dot first: "1.5" uses
        /// dotFormat, "1,5" uses commaFormat, and both give 1.5. Text with neither separator goes
        /// through int.Parse, so "15" gives 15, but "3000000000" or "1e5" gives the default.
        /// </summary>
        public static double ParseDouble(this string pValue, double pDefaultValue)
        {
            if (pValue == null || pValue.Trim() == string.Empty)
            {
                return pDefaultValue;
            }

            try
            {
                string str = pValue.Trim();

                if (str.Contains(dotFormat.NumberDecimalSeparator))
                    return Double.Parse(str, dotFormat);
                else if (str.Contains(commaFormat.NumberDecimalSeparator))
                    return Double.Parse(str, commaFormat);
                else
                    return int.Parse(str);
            }
            catch
            {
                return pDefaultValue;
            }
        }
        #endregion

        #region ParseDouble(XAttribute pAttribute, double pDefaultValue)
        public static double ParseDouble(XAttribute pAttribute, double pDefaultValue)
        {
            if (pAttribute == null || pAttribute.Value == null)
            {
                return pDefaultValue;
            }

            return ParseDouble(pAttribute.Value, pDefaultValue);
        }
        #endregion

        #region ParseDouble(XElement pElement, double pDefaultValue)
        public static double ParseDouble(XElement pElement, double pDefaultValue = 0)
        {
            if (pElement == null || pElement.Value == null)
            {
                return pDefaultValue;
            }

            return ParseDouble(pElement.Value, pDefaultValue);
        }
        #endregion

        #endregion

        #region ParseBool

        #region ParseBool(string pValue, bool pDefaultValue)
		/// <summary>
		/// bool.Parse accepts only "true" or "false" in any letter case; text such as "1" or "yes"
		/// returns the default.
		/// </summary>
		public static bool ParseBool(this string pValue, bool pDefaultValue)
		{
			if (pValue == null || pValue.Trim() == string.Empty)
			{
				return pDefaultValue;
			}

			try
			{
				return bool.Parse(pValue.Trim());
			}
			catch
			{
				return pDefaultValue;
			}
		}
		#endregion

		#region ParseBool(XAttribute pAttribute, bool pDefaultValue)
		public static bool ParseBool(XAttribute pAttribute, bool pDefaultValue)
		{
			if (pAttribute == null || pAttribute.Value == null)
			{
				return pDefaultValue;
			}

			return ParseBool(pAttribute.Value, pDefaultValue);
		}
		#endregion

		#region ParseBool(XElement pElement, bool pDefaultValue)
		public static bool ParseBool(XElement pElement, bool pDefaultValue = false)
		{
			if (pElement == null || pElement.Value == null)
			{
				return pDefaultValue;
			}

			return ParseBool(pElement.Value, pDefaultValue);
		}

        #endregion

        #endregion

        /// <summary>
        /// Enum names are matched case-insensitively, and numeric text is accepted as well. An
        /// empty element makes Enum.Parse throw, which returns defaultValue. There is only an
        /// XElement overload.
        /// </summary>
        public static Enum ParseEnum(XElement element, Enum defaultValue, Type enumType)
        {
            if (element == null || element.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return (Enum)Enum.Parse(enumType, element.Value, true);
            }
            catch
            {
                return defaultValue;
            }
        }

		#region ParseTimeSpan

		#region ParseTimeSpan(string pValue, TimeSpan pDefaultValue)
		/// <summary>
		/// TimeSpan.Parse expects the form [d.]hh:mm[:ss[.ff]]; "01:30:00" gives 90 minutes, and
		/// anything malformed or out of range gives the default.
		/// </summary>
		public static TimeSpan ParseTimeSpan(string pValue, TimeSpan pDefaultValue)
		{
			if (pValue == null || pValue.Trim() == string.Empty)
			{
				return pDefaultValue;
			}

			try
			{
				return TimeSpan.Parse(pValue.Trim());
			}
			catch
			{
				return pDefaultValue;
			}
		}
		#endregion

		#region ParseTimeSpan(XAttribute pAttribute, TimeSpan pDefaultValue)
		public static TimeSpan ParseTimeSpan(XAttribute pAttribute, TimeSpan pDefaultValue)
		{
			if (pAttribute == null || pAttribute.Value == null)
			{
				return pDefaultValue;
			}

			return ParseTimeSpan(pAttribute.Value, pDefaultValue);
		}
		#endregion

		#region ParseTimeSpan(XElement pElement, TimeSpan pDefaultValue)
		public static TimeSpan ParseTimeSpan(XElement pElement, TimeSpan pDefaultValue)
		{
			if (pElement == null || pElement.Value == null)
			{
				return pDefaultValue;
			}

			return ParseTimeSpan(pElement.Value, pDefaultValue);
		}
		#endregion

		#endregion

		#region ParseDateTime

		#region ParseDateTime(string pValue, string pFormat, DateTime pDefaultValue)
		/// <summary>
		/// After trimming, the text must match pFormat exactly under the invariant culture; a
		/// mismatch or a null pFormat throws and returns the default.
		/// </summary>
		public static DateTime ParseDateTime(string pValue, string pFormat, DateTime pDefaultValue)
		{
			if (pValue == null || pValue.Trim() == string.Empty)
			{
				return pDefaultValue;
			}

			try
			{
				return DateTime.ParseExact(pValue.Trim(), pFormat, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				return pDefaultValue;
			}
		}
		#endregion

		#region ParseDateTime(XAttribute pAttribute, string pFormat, DateTime pDefaultValue)
		public static DateTime ParseDateTime(XAttribute pAttribute, string pFormat, DateTime pDefaultValue)
		{
			if (pAttribute == null || pAttribute.Value == null)
			{
				return pDefaultValue;
			}

			return ParseDateTime(pAttribute.Value, pFormat, pDefaultValue);
		}
		#endregion

		#region ParseDateTime(XElement pElement, string pFormat, DateTime pDefaultValue)
		public static DateTime ParseDateTime(XElement pElement, string pFormat, DateTime pDefaultValue)
		{
			if (pElement == null || pElement.Value == null)
			{
				return pDefaultValue;
			}

			return ParseDateTime(pElement.Value, pFormat, pDefaultValue);
		}
		#endregion

		#endregion

		/// <summary>
		/// One millisecond is 10,000 ticks, so 1500 gives 15,000,000 ticks, which is 1.5 seconds
		/// after the Unix epoch in UTC. The result is then converted to local time.
		/// </summary>
		public static DateTime ConvertJavaMilliSecondsToDateTime(long javaMS)
		{
		    DateTime dt1970 = new DateTime(1970,1,1, 0, 0, 0, DateTimeKind.Utc);
			return dt1970.Add(new TimeSpan(javaMS*TimeSpan.TicksPerMillisecond)).ToLocalTime();
		}

        #region ParseColor

        #region ParseHexColor(XElement element, Color defaultValue)
        /// <summary>
        /// The default covers a missing element and colour text that the string overload cannot
        /// read, such as an empty or non-hex value.
        /// </summary>
        public static Color ParseHexColor(XElement element, Color defaultValue)
        {
            if (element == null || element.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return ParseHexColor(element.Value);
            }
            catch
            {
                return defaultValue;
            }
        }
        #endregion

        #region ParseColor(XAttribute attribute, Color defaultValue)
        public static Color ParseHexColor(XAttribute attribute, Color defaultValue)
        {
            if (attribute == null || attribute.Value == null)
            {
                return defaultValue;
            }

            try
            {
                return ParseHexColor(attribute.Value);
            }
            catch
            {
                return defaultValue;
            }
        }
        #endregion

        #region ParseHexColor(string hex)
        /// <summary>
        /// A leading '#' is optional. Eight digits read as AARRGGBB, while six read as RRGGBB with
        /// alpha 0xFF; for example, "#80FF0000" gives a=0x80, r=0xFF, g=0, b=0. With seven digits
        /// the last is ignored, and an empty or shorter string throws.
        /// </summary>
        public static Color ParseHexColor(string hex)
        {
            if (hex[0] == '#')
            {
                hex = hex.Substring(1);
            }

            byte a = 0xff, r = 0xff, g = 0xff, b = 0xff;
            int start = 0;
            if (hex.Length == 8)
            {
                a = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                start = 2;
            }
            r = byte.Parse(hex.Substring(start, 2), System.Globalization.NumberStyles.HexNumber);
            g = byte.Parse(hex.Substring(start + 2, 2), System.Globalization.NumberStyles.HexNumber);
            b = byte.Parse(hex.Substring(start + 4, 2), System.Globalization.NumberStyles.HexNumber);

            return Color.FromArgb(a, r, g, b);
        }
        #endregion

        #endregion   

        /// <summary>
        /// Lower-cases the URL and looks for "manifest" after the first character; a match at
        /// position 0 returns false, and a null url throws.
        /// </summary>
        public static bool IsSmoothUrl(string url)
        {
            return (url.ToLower().IndexOf("manifest") > 0);
        }
    }
}
