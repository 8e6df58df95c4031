/*
 * Enumerates comparison, flag, null and type tests; Undefined is first, so it is the default.
 */
namespace SmartFrame.Generic.TypeConverters
{
    public enum BooleanOperationTypes
    {
        Undefined,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        Equal,
        NotEqual,
        HasFlag,
        IsNull,
        IsNotNull,
        IsType,
        IsNotType,
    }
}
