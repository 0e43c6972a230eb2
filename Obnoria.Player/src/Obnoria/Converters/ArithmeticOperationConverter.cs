/*
 * Binding converter that combines the bound value with the converter parameter using the Operator
 * set on the converter instance, and returns the result as text formatted with NumberFormat.
 * Errors are never thrown to the binding: missing input and parse failures come back as fixed
 * error strings. It converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Obnoria.Converters
{
    public class ArithmeticOperationConverter : IValueConverter
    {
        public Operator Operator
        {
            get;
            set;
        }

        public string NumberFormat
        {
            get;
            set;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return "missing operand";
            }

            try
            {
                double operand1, operand2;
                double result = 0;

                // Both operands go through invariant-culture text, so "2.5" parses with a dot
                // whatever the UI culture. For example, value 10, parameter "2.5", Multiply and
                // NumberFormat "F1" give "25.0".
                operand1 = Double.Parse(string.Format(CultureInfo.InvariantCulture, System.Convert.ToString(value, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture.NumberFormat);
                operand2 = Double.Parse(string.Format(CultureInfo.InvariantCulture, System.Convert.ToString(parameter, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture.NumberFormat);

                // An Operator value that matches no case leaves result at 0.
                switch (this.Operator)
                {
                    case Operator.Add:
                        result = operand1 + operand2;
                        break;
                    case Operator.Subtract:
                        result = operand1 - operand2;
                        break;
                    case Operator.Multiply:
                        result = operand1 * operand2;
                        break;
                    case Operator.Divide:
                        // Dividing by zero gives Infinity or NaN rather than an exception, so that
                        // value is formatted instead of reported as "calc error".
                        result = operand1 / operand2;
                        break;
                }

                return result.ToString(NumberFormat);
            }
            catch (Exception)
            {
                return "calc error";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
