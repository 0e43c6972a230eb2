/*
 * Type converter from a string to the type given at construction: enum names, or any type the
 * framework's Convert.ChangeType knows, read with the culture passed in.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MVVM.Helpers
{
    public class ConvertFromStringConverter : TypeConverter
    {
        private readonly Type type;

        public ConvertFromStringConverter(Type type)
        {
            this.type = type;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            return Convert.ChangeType(text, target, culture ?? CultureInfo.CurrentCulture);
        }
    }
}
