/*
 * Converts a value to a requested type for binding, returning null instead of throwing when no
 * conversion works. ConvertToType returns the value unchanged when it already fits, and otherwise
 * asks GetTypeConverter for a converter. GetTypeConverter prefers the one named by the type's
 * TypeConverterAttribute and falls back to ConvertFromStringConverter.
 */
using System;
using System.ComponentModel;
namespace MVVM.Helpers
{
    /// <summary>
    /// Class to attempt simple safe type conversions for conversions, where a ConverterParameter
    /// should be workable for converting
    /// </summary>
    public static class ConverterHelper
    {
        /// <summary>
        /// Attempt to convert a value to a target Type!
        /// Ensures that two way binding won't throw exceptions on a failed conversion.
        /// </summary>
        public static object ConvertToType(object value, Type type)
        {
            if (value == null)
                return null;

            // Covers exact matches, subclasses and implemented interfaces, so no conversion is
            // attempted for them.
            if (type.IsAssignableFrom(value.GetType()))
                return value;
            
            TypeConverter typeConverter = ConverterHelper.GetTypeConverter(type);

            // A null converter can come from an attribute naming a type that is not a
            // TypeConverter.
            if (typeConverter != null && typeConverter.CanConvertFrom(value.GetType()))
            {
                try
                {
                    return typeConverter.ConvertFrom(value);
                }
                catch
                {
                    // Text the converter cannot read, such as "abc" for a number, falls through
                    // to null below.
                }
            }
            
            // Failed conversions give null rather than an exception, which keeps two-way bindings
            // from throwing.
            return null;
        }

        public static TypeConverter GetTypeConverter(Type type)
        {
            // If the property type has a TypeConverterAttribute use that
            TypeConverterAttribute converter = Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute), false) as TypeConverterAttribute;
            if (converter != null)
            {
                try
                {
                    // Passing false makes an unknown type name return null instead of throwing.
                    Type converterType = Type.GetType(converter.ConverterTypeName, false);
                    if (converterType != null)
                        return Activator.CreateInstance(converterType) as TypeConverter;
                }
                catch
                {
                    // Type conversion failed, end the attempt at a standard way to convert a value type
                }
            }
            // Reached when there is no attribute, or when the named converter could not be
            // resolved or created.
            return new ConvertFromStringConverter(type);
        }
    }

}
