/*
 * Static helpers that build a Binding on a property path and attach it to an element property in
 * one call. The overloads differ in which of mode, converter, converter parameter or explicit
 * source they set. Without a Source, the path resolves against the element's DataContext.
 * CreateLayoutSwitchBindings ties the Visibility of two containers to one property so they switch
 * as a pair.
 */
using System.Windows;
using System.Windows.Data;
using Obnoria.Converters;

namespace Obnoria.Data
{
    public static class BindingUtility
    {
        /// <summary>
        /// SetBinding replaces any binding or local value already set on targetProperty.
        /// </summary>
        public static void AddBinding(FrameworkElement targetElement, DependencyProperty targetProperty, string propertyName, BindingMode mode)
        {
            Binding b = new Binding(propertyName);
            b.Mode = mode;

            targetElement.SetBinding(targetProperty, b);
        }

        public static void AddBinding(FrameworkElement targetElement, DependencyProperty targetProperty, string propertyName, BindingMode mode, IValueConverter converter, object converterParameter)
        {
            Binding b = new Binding(propertyName);
            b.Mode = mode;
            b.Converter = converter;
            b.ConverterParameter = converterParameter;

            targetElement.SetBinding(targetProperty, b);
        }

        /// <summary>
        /// This is the only overload declared as an extension method, so it can also be called as
        /// element.AddBinding(...).
        /// </summary>
        public static void AddBinding(this FrameworkElement targetElement, DependencyProperty targetProperty, string propertyName, BindingMode mode, IValueConverter converter)
        {
            Binding b = new Binding(propertyName);
            b.Mode = mode;
            b.Converter = converter;

            targetElement.SetBinding(targetProperty, b);
        }

        /// <summary>
        /// The Source replaces the DataContext, so the path is read from the given object.
        /// </summary>
        public static void AddBinding(FrameworkElement targetElement, DependencyProperty targetProperty, string propertyName, BindingMode mode, object source)
        {
            Binding b = new Binding(propertyName);
            b.Mode = mode;
            b.Source = source;

            targetElement.SetBinding(targetProperty, b);

        }

        /// <summary>
        /// The binding is returned without being attached; the caller must still apply it, for
        /// example with SetBinding.
        /// </summary>
        public static Binding CreateTwoWayBinding(string bindingName)
        {
            return new Binding(bindingName) { Mode = BindingMode.TwoWay };
        }

        public static void CreateLayoutSwitchBindings(FrameworkElement normalContainer, FrameworkElement miniContainer, string propertyName)
        {
            Binding normalBinding = new Binding(propertyName);
            // The two converters differ only in swapped MatchVisibility and MismatchVisibility,
            // with the same CompareValue of true. The normal and mini containers are therefore set
            // up to show oppositely for any value of the property.
            ValueToVisibilityConverter normalConverter = new ValueToVisibilityConverter { MatchVisibility = Visibility.Collapsed, MismatchVisibility = Visibility.Visible, CompareValue = true };
            normalBinding.Converter = normalConverter;
            normalContainer.SetBinding(FrameworkElement.VisibilityProperty, normalBinding);

            Binding miniBinding = new Binding(propertyName);
            ValueToVisibilityConverter miniConverter = new ValueToVisibilityConverter { MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed, CompareValue = true };
            miniBinding.Converter = miniConverter;
            miniContainer.SetBinding(FrameworkElement.VisibilityProperty, miniBinding);
        }
    }
}
