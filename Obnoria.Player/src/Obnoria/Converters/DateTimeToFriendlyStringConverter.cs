using System;
using System.Windows.Data;
using System.Globalization;
using System.Resources;
using Obnoria.CommonResources.Resources;

namespace Obnoria.Converters
{
	/// <summary>
	/// Formats a DateTime for bindings. When FriendlyDateFormat is set, dates falling tomorrow,
	/// today or tonight get a word inserted as {0}, with the date passed as {1}. Other dates use
	/// DateFormat. The result is then either fully upper-cased or has only its first letter
	/// capitalised. The derived class fills all formats and words from the PlayerStrings resources.
	/// </summary>
	public class GenericDateTimeToFriendlyStringConverter : IValueConverter
	{
        public string DateFormat { get; set; }
        public bool UpperCaseOnly { get; set; }
        public string FriendlyDateFormat { get; set; }
        public string FriendlyTodayWord { get; set; }
        public string FriendlyTonightWord { get; set; }
        public string FriendlyTomorrowWord { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Anything that is not a boxed DateTime yields fixed text instead of an exception, so
			// a bad binding shows in the UI rather than breaking it.
			if (value == null || value.GetType() != typeof(DateTime))
			{
				return "invalid date";
			}

			string s;
			DateTime d = (DateTime)value;

			// DateTime.MinValue is treated as "no date" and renders as an empty label.
			if (d == DateTime.MinValue)
			{
                return "";
			}
            	
			try
			{
				if (!string.IsNullOrEmpty(this.FriendlyDateFormat))
				{
                    // A date counts as tomorrow when one day before it is today's date: if today
                    // is the 10th, a value on the 11th at 09:00 steps back to the 10th and gets
                    // the tomorrow word.
                    DateTime yesterday = d.AddDays(-1);
                    
                    // Check if the date is tomorrow
                    if (yesterday.Date == DateTime.Now.Date && !string.IsNullOrEmpty(this.FriendlyTomorrowWord))
                    {
                        return this.correctCase(string.Format( this.FriendlyDateFormat, this.FriendlyTomorrowWord, d));
                    }

                    // Check if the date is tonight or today
                    if (d.Date == DateTime.Now.Date)
                    {
                        if(d.Hour >= 18 && !string.IsNullOrEmpty(this.FriendlyTonightWord))
                        {
                            return this.correctCase(string.Format( this.FriendlyDateFormat, this.FriendlyTonightWord, d));
                        }
                        else if(!string.IsNullOrEmpty(this.FriendlyTodayWord))
                        {
                            return this.correctCase(string.Format( this.FriendlyDateFormat, this.FriendlyTodayWord, d));
                        }
                    }
                }

                // A DateFormat containing braces is used as a full composite format. A bare one
                // such as "0:dd MMM" is wrapped to "{0:dd MMM}". A null DateFormat throws at
                // Contains, and the catch turns that into "invalid format".
                if(this.DateFormat.Contains("{"))
                {
                    s = this.correctCase(string.Format(this.DateFormat, d));
                }
                else
                {
                    s = this.correctCase(string.Format("{" + this.DateFormat + "}", d));
                }
			}
			catch (Exception)
			{
				s = "invalid format";
			}

			return s;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Capitalises only the first character unless UpperCaseOnly is set. An empty string throws
		/// at a[0]; within Convert's try block that becomes "invalid format".
		/// </summary>
		private string correctCase(string s)
		{
			if (this.UpperCaseOnly)
			{
				return s.ToUpper();
			}

			char[] a = s.ToCharArray();
			a[0] = char.ToUpper(a[0]);
			return new string(a);
		}
	}

    public class DateTimeToFriendlyStringConverter : GenericDateTimeToFriendlyStringConverter
    {
        /// <summary>
        /// Loads the plain and friendly formats and the three words from PlayerStrings;
        /// UpperCaseOnly keeps its default of false.
        /// </summary>
        public DateTimeToFriendlyStringConverter()
        {
            ResourceManager resPlayer = new ResourceManager(typeof(PlayerStrings));
            DateFormat = resPlayer.GetString("FriendlyDateTime_PlainDateFormat");
            FriendlyDateFormat = resPlayer.GetString("FriendlyDateTime_DateFormat");
            FriendlyTodayWord = resPlayer.GetString("FriendlyDateTime_Today");
            FriendlyTomorrowWord = resPlayer.GetString("FriendlyDateTime_Tomorrow");
            FriendlyTonightWord = resPlayer.GetString("FriendlyDateTime_Tonight");
        }
    }
}
