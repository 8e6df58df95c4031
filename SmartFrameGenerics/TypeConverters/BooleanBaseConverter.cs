using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SmartFrame.Basic;

namespace SmartFrame.Generic.TypeConverters
{
    /// <summary>
    /// Base converter, doesn't depend directly on IConvertable so DateTime and other types that aren't directly convertable can be used.
    /// </summary>
    public abstract class BooleanBaseConverter : IValueConverter
    {
        protected abstract BooleanOperationTypes OperationType { get; }

        /// <summary>
        /// A Visibility target receives Visible or Collapsed. Every other target type receives the
        /// raw bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = DoConversion(value, parameter, OperationType);
            if (targetType == typeof(Visibility))
            {
                return result ? Visibility.Visible : Visibility.Collapsed;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// A null value yields false for every operation except IsNull, which yields true.
        /// </summary>
        public static bool DoConversion(object value, object parameter, BooleanOperationTypes operation)
        {
            if (value == null) return operation == BooleanOperationTypes.IsNull;

            if (operation == BooleanOperationTypes.IsNull || operation == BooleanOperationTypes.IsNotNull)
                return GetObjectFunktion(operation)(value);

            // Every remaining operation needs a parameter, so a missing one yields false.
            if (parameter == null) return false;

            if (operation == BooleanOperationTypes.HasFlag)
            {
                if (!(value is Enum) || !(parameter is Enum)) return false;
                return GetEnumFunction(operation)(value as Enum, parameter as Enum);
            }

            if (operation.EqualsAny(BooleanOperationTypes.IsType, BooleanOperationTypes.IsNotType))
            {
                if (value == null || !(parameter is Type)) return false;
                return GetTypeFunction(operation)(value, parameter as Type);
            }

            if (!(value is IComparable) || !(parameter is IConvertible)) return false;

            var valueA = (IComparable)value;
            // The parameter, often a XAML string, is converted to the value's runtime type. For
            // example, "5" becomes int 5 for an int value. A parameter that cannot be converted
            // yields false.
            IComparable valueB;
            try
            {
                valueB = (IComparable)System.Convert.ChangeType(parameter, value.GetType());
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return false;
            }
            return GetFunction(operation)(valueA, valueB);
        }

        private static bool GreaterThan(IComparable value, IComparable parameter) { return value.CompareTo(parameter) > 0; }

        private static bool GreaterThanOrEqual(IComparable value, IComparable parameter) { return value.CompareTo(parameter) >= 0; }

        private static bool LessThan(IComparable value, IComparable parameter) { return value.CompareTo(parameter) < 0; }

        private static bool LessThanOrEqual(IComparable value, IComparable parameter) { return value.CompareTo(parameter) <= 0; }

        private static bool Equal(IComparable value, IComparable parameter) { return value.CompareTo(parameter) == 0; }

        private static bool NotEqual(IComparable value, IComparable parameter) { return value.CompareTo(parameter) != 0; }

        private static bool HasFlag(Enum value, Enum parameter) { return value.HasFlag(parameter); }

        private static bool IsNull(object value) { return value == null; }

        private static bool IsNotNull(object value) { return value != null; }

        /// <summary>
        /// Exact type match: a derived type does not count as IsType.
        /// </summary>
        private static bool IsType(object source, Type type) { return source.GetType() == type; }

        private static bool IsNotType(object source, Type type) { return source.GetType() != type; }

        private static bool Undefined(IComparable value, IComparable parameter) { return false; }

        private static bool UndefinedEnum(Enum value, Enum parameter) { return false; }

        private static bool UndefinedObject(object value) { return false; }

        private static bool UndefinedType(object source, Type parameter) { return false; }

        private static System.Func<IComparable, IComparable, bool> GetFunction(BooleanOperationTypes operation)
        {
            switch (operation)
            {
                case BooleanOperationTypes.GreaterThan:
                    return GreaterThan;
                case BooleanOperationTypes.GreaterThanOrEqual:
                    return GreaterThanOrEqual;
                case BooleanOperationTypes.LessThan:
                    return LessThan;
                case BooleanOperationTypes.LessThanOrEqual:
                    return LessThanOrEqual;
                case BooleanOperationTypes.Equal:
                    return Equal;
                case BooleanOperationTypes.NotEqual:
                    return NotEqual;
                default:
                    return Undefined;
            }
        }

        private static Func<Enum, Enum, bool> GetEnumFunction(BooleanOperationTypes operation)
        {
            if (operation == BooleanOperationTypes.HasFlag)
                return HasFlag;
            return UndefinedEnum;
        }

        private static Func<object, bool> GetObjectFunktion(BooleanOperationTypes operation)
        {
            switch (operation)
            {
                case BooleanOperationTypes.IsNull:
                    return IsNull;
                case BooleanOperationTypes.IsNotNull:
                    return IsNotNull;
                default:
                    return UndefinedObject;
            }
        }

        private static Func<object, Type, bool> GetTypeFunction(BooleanOperationTypes operation)
        {
            switch (operation)
            {
                case BooleanOperationTypes.IsType:
                    return IsType;
                case BooleanOperationTypes.IsNotType:
                    return IsNotType;
                default:
                    return UndefinedType;
            }
        }
    }

    /// <summary>
    /// Converter for comparing.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class GreaterThanConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.GreaterThan;
    }

    /// <summary>
    /// Converter for comparing.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class GreaterThanOrEqualConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.GreaterThanOrEqual;
    }

    /// <summary>
    /// Converter for comparing.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class LessThanConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.LessThan;
    }

    /// <summary>
    /// Converter for comparing.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class LessThanOrEqualConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.LessThanOrEqual;
    }

    /// <summary>
    /// Converter for comparing equal.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class EqualConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.Equal;
    }

    /// <summary>
    /// Converter for comparing not equal.
    /// </summary>
    /// <remarks>
    /// The value and parameter must implement IConvertible and IComparable
    /// </remarks>
    public class NotEqualConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.NotEqual;
    }

    /// <summary>
    /// Converter for Flag comparision.
    /// </summary>
    /// <remarks>
    /// The value and parameter must be a enum type.
    /// </remarks>
    public class HasFlagConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.HasFlag;
    }

    public class IsNullConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.IsNull;
    }

    public class IsNotNullConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.IsNotNull;
    }

    public class IsTypeConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.IsType;
    }

    public class IsNotTypeConverter : BooleanBaseConverter
    {
        protected override BooleanOperationTypes OperationType => BooleanOperationTypes.IsNotType;
    }
}
