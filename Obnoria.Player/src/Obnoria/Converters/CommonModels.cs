/*
 * Option enums for the converters: arithmetic operator, comparison kind and visibility-mapping
 * direction.
 */
namespace Obnoria.Converters
{
    public enum Operator { Add, Subtract, Multiply, Divide };

    public enum ValueComparator { EQUALS, LESS_THAN, GREATER_THAN };

    public enum VisibilityConverterMode { VisibleIfTrue, VisibleIfNotTrue, TrueIfVisible, TrueIfNotVisible }
}
