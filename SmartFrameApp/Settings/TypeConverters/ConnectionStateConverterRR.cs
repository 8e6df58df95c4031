/*
 * Turns connection state flags into display values for a property grid and for WPF bindings.
 * StatusOfState condenses a ConnectionState into one ConnectionStatus, and ConvertTo maps that
 * status to a brush, a border thickness or a resource message. The IValueConverter methods
 * delegate to the TypeConverter ones, so both paths share the same mapping. Input may be a raw
 * ConnectionState or an already condensed ConnectionStatus.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Properties;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace SmartFrame.App.Settings.TypeConverters
{
    /// <summary>
    /// class provides a converter for ConnectionState to property grid
    /// </summary>
    public class ConnectionStateConverterRR : TypeConverter, IValueConverter
    {
        #region IValueConverter Implementation

        /// <summary>
        /// Condensed status; callers may pass it directly instead of raw flags.
        /// </summary>
        public enum ConnectionStatus { Error, SmartCore, Unknown, UnknownEnlisted, NotConnected, DataStream, OK, NoData };

        /// <summary>
        /// converts the ConnectionState value to the target type
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Passes a null context, so the result depends only on the value and the target type.
            return ConvertTo(null, culture, value, targetType);
        }

        /// <summary>
        /// converts the value back by way of ConvertFrom
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertFrom yields a Brush, or null for other input, so ConvertBack returns the
            // brush for a state rather than a state.
            return ConvertFrom(null, culture, value);
        }

        #endregion // IValueConverter Implementation

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Accepts both input forms that ConvertTo handles, plus whatever the base converter
            // accepts.
            return typeof(ConnectionState).Equals(sourceType) || typeof(ConnectionStatus).Equals(sourceType) || base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only string, Brush and Thickness targets get custom handling; other types defer to
            // the base converter.
            return typeof(string).Equals(destinationType) || typeof(Brush).Equals(destinationType) || typeof(Thickness).Equals(destinationType) ||base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Converting from a state or status produces its brush.
            return ConvertTo(context, culture, value, typeof(Brush));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Any value that is neither type, including null, yields null before it can reach the
            // cast below.
            if (!IsValid(context, value)) return null;
            // A ConnectionStatus passes through unchanged; a ConnectionState is condensed first.
            ConnectionStatus status = value is ConnectionStatus ? (ConnectionStatus)value : StatusOfState((ConnectionState)value);

            if     (typeof(Brush    ).Equals(destinationType)) return getBrushOfState(status);
            else if(typeof(Thickness).Equals(destinationType)) return getThicknessOfState(status);
            else if(typeof(string   ).Equals(destinationType)) return getMsgOfState(status);
            // Targets other than the three above use the base TypeConverter behaviour.
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return value is ConnectionState || value is ConnectionStatus;
        }

        public static ConnectionStatus StatusOfState(ConnectionState state)
        {
            // Checks run in priority order: an error flag outranks received SmartCore data, which
            // outranks everything else. Before initialization only OPEN is consulted, giving
            // UnknownEnlisted when set and Unknown otherwise.
            if (state.HasFlag(ConnectionState.ERROR)) return ConnectionStatus.Error;
            if (state.HasFlag(ConnectionState.SMARTCORE_DATA_RECEIVED)) return ConnectionStatus.SmartCore;
            if(!state.HasFlag(ConnectionState.INITIALIZED)) return state.HasFlag(ConnectionState.OPEN) ? ConnectionStatus.UnknownEnlisted : ConnectionStatus.Unknown;

            // Not ready only when data is expected and no messages have arrived; either flag alone
            // keeps it ready.
            bool isReady = !(state.HasFlag(ConnectionState.EXPECT_DATA) && state.HasFlag(ConnectionState.NOMESSAGES));

            // Example: INITIALIZED, OPEN, EXPECT_DATA and NOMESSAGES give NoData, while
            // INITIALIZED and EXPECT_DATA without OPEN give DataStream.
            if (state.HasFlag(ConnectionState.OPEN))
            {
                if (!isReady) return ConnectionStatus.NoData;
                return ConnectionStatus.OK;
            }
            else
            {
                if (!isReady) return ConnectionStatus.NotConnected;
                return ConnectionStatus.DataStream;
            }
        }

        private static Brush getBrushOfState(ConnectionStatus status)
        {
            switch (status)
            {
                case ConnectionStatus.Error: return Brushes.Red;
                case ConnectionStatus.SmartCore: return Brushes.Thistle;
                case ConnectionStatus.UnknownEnlisted: return Brushes.CornflowerBlue;
                case ConnectionStatus.NotConnected: return Brushes.DarkRed;
                case ConnectionStatus.DataStream: return Brushes.Gold;
                case ConnectionStatus.OK: return Brushes.YellowGreen;
                case ConnectionStatus.NoData: return Brushes.Orange;
                // Unknown and any value not listed fall back to light gray.
                case ConnectionStatus.Unknown:
                default: return Brushes.LightGray;
            }
        }

        private static string getMsgOfState(ConnectionStatus status)
        {
            switch(status)
            {
                case ConnectionStatus.Error: return Resources.err_ConnectionStatus_Error;
                case ConnectionStatus.SmartCore: return Resources.err_ConnectionStatus_SmartCore;
                case ConnectionStatus.UnknownEnlisted: return Resources.err_ConnectionStatus_UnknownEnlisted;
                case ConnectionStatus.NotConnected: return Resources.err_ConnectionStatus_NotConnected;
                case ConnectionStatus.DataStream: return Resources.err_ConnectionStatus_DataStream;
                // A healthy connection shows no message.
                case ConnectionStatus.OK: return string.Empty;
                case ConnectionStatus.NoData: return Resources.str_WaitingForMessages;
                // Unknown and any value not listed get the generic unknown-status message.
                case ConnectionStatus.Unknown:
                default: return Resources.err_ConnectionStatus_Unknown;
            }
        }
        private static Thickness getThicknessOfState(ConnectionStatus status)
        {
            switch (status)
            {
                // Both groups return the same uniform thickness of 1.0 on every side.
                case ConnectionStatus.Error:
                case ConnectionStatus.UnknownEnlisted:
                case ConnectionStatus.NoData:
                    return new Thickness(1.0);
                case ConnectionStatus.SmartCore:
                case ConnectionStatus.Unknown:
                case ConnectionStatus.NotConnected:
                case ConnectionStatus.DataStream:
                case ConnectionStatus.OK:
                default:
                    return new Thickness(1.0);
            }
        }
    }
}
