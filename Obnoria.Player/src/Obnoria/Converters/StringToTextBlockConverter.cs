/*
 * Turns a string with a small set of HTML-like tags into a wrapping TextBlock of Runs for one-way
 * binding; ConvertBack is not supported. Tag pairs b and u give bold and underlined Runs, any
 * other pair gives a plain Run of its inner text, and br tags become line breaks.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;

namespace Obnoria.Converters
{
    public class StringToTextBlockConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new TextBlock() { Text = "" };
            }

            return toRichText(value.ToString());
        }

        private TextBlock toRichText(string pText)
        {

            TextBlock result = new TextBlock() { TextWrapping =  TextWrapping.Wrap, Text = ""};
            string textString = pText;
            // Raw line breaks are dropped first, so only br tags, which the next line turns into
            // CRLF, break lines.
            textString = textString.Replace("\r","").Replace("\n","");
            textString = textString.Replace("<br>", "\r\n").Replace("<br/>", "\r\n");
            /*
             * i * found existing section
             * r * Start index in replace string
             * c * start of end element
             * b * end of end element
             */ 
            int i = textString.IndexOf('<');
            int r = textString.IndexOf('>') + 1;
            int c = r > 1 ? textString.IndexOf('<', r) : -1;
            int b = c > 0 ? textString.IndexOf('>', c) + 1 : -1;
            // Each pass consumes the text up to the end of one closing tag; when no '<' follows
            // the first '>', b stays -1 and the loop ends.
            while (b > 0)
            {
                if (i > 0)
                {
                    // Trace for "a<b>x</b>c": i=1, r=4, c=5, b=9, so "a" is added here, "x" is
                    // added as bold below, and the loop goes on with "c".
                    result.Inlines.Add(new Run() { Text = textString.Substring(0, i) });
                }
                string current = textString.Substring(i, b - i);
                if (current.StartsWith("<b>"))
                {
                    result.Inlines.Add(new Run() { Text = textString.Substring(r, c - r), FontWeight = FontWeights.Bold});
                }
                else if (current.StartsWith("<u>"))
                {
                    result.Inlines.Add(new Run() { Text = textString.Substring(r, c - r), TextDecorations = TextDecorations.Underline });
                }
                else
                {
                    result.Inlines.Add(new Run() { Text = textString.Substring(r, c - r) });
                }
                textString = textString.Substring(b);
                i = textString.IndexOf('<');
                r = textString.IndexOf('>') + 1;
                c = r > 1 ? textString.IndexOf('<', r) : -1;
                b = c > 0 ? textString.IndexOf('>', c) + 1 : -1;

            }
            // Whatever follows the last tag pair, such as "c" above, or the whole string when
            // there are no tags, becomes the final Run.
            result.Inlines.Add(new Run() { Text = textString });
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private Run toBold(string pText)
        {
            Run result = new Run();
            result.FontWeight = FontWeights.Bold;
            result.Text = pText;

            return result;
        }
    }
}
