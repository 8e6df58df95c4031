/*
 * Gathers shared pieces of a configuration view. It has extension methods that convert between
 * CommunicationHelper.DeviceType and CommunicationType, static drawing, sorting, identifier and
 * file-name values, a free-message sender and observable network-setting wrappers.
 * FreeMessageHelper packs serial numbers and IDs into byte strings, logs them, wraps them in a
 * CANFreeMessage and raises that as an SFCommand on its data source. Dispose drops that source, so
 * later sends only log. The wrappers hold each network value twice, as Current and New, and most
 * of their setters call NotifyPropertyChanged only when the stored value actually changes.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.App.Forms.Connection;
using System.Windows.Interop;
using SmartFrame.App.Manager;

using SmartFrame.Modules.View.CANFreeMessage;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Each of the six named members converts both ways. A round trip through both methods
    /// therefore returns the starting value for those six and DeviceType.UNDEFINED for any other
    /// input.
    /// </summary>
    public static class CommunicationHelperExtensions
    {
        /// <summary>
        /// The kind of link of a device type, by name (UDP_ETHERNET is SMS_ETHERNET); BROADCAST and
        /// UNDEFINED have none. ToDeviceType is the reverse.
        /// </summary>
        public static SmartFrame.App.Forms.Connection.CommunicationType ToCommunicationType(this CommunicationHelper.DeviceType source)
        {
            switch (source)
            {
                case CommunicationHelper.DeviceType.CAN: return SmartFrame.App.Forms.Connection.CommunicationType.CAN;
                case CommunicationHelper.DeviceType.RS485: return SmartFrame.App.Forms.Connection.CommunicationType.RS485;
                case CommunicationHelper.DeviceType.ETHERNET: return SmartFrame.App.Forms.Connection.CommunicationType.ETHERNET;
                case CommunicationHelper.DeviceType.VIRTUAL: return SmartFrame.App.Forms.Connection.CommunicationType.VIRTUAL;
                case CommunicationHelper.DeviceType.UDP_ETHERNET: return SmartFrame.App.Forms.Connection.CommunicationType.SMS_ETHERNET;
                case CommunicationHelper.DeviceType.REST: return SmartFrame.App.Forms.Connection.CommunicationType.REST;
                default: return SmartFrame.App.Forms.Connection.CommunicationType.UNDEFINED;
            }
        }

        /// <summary>
        /// Any CommunicationType outside the six cases falls to the default and yields
        /// DeviceType.UNDEFINED. This includes UNDEFINED itself and values cast from arbitrary
        /// integers.
        /// </summary>
        public static CommunicationHelper.DeviceType ToDeviceType(this SmartFrame.App.Forms.Connection.CommunicationType source)
        {
            switch (source)
            {
                case SmartFrame.App.Forms.Connection.CommunicationType.CAN: return CommunicationHelper.DeviceType.CAN;
                case SmartFrame.App.Forms.Connection.CommunicationType.RS485: return CommunicationHelper.DeviceType.RS485;
                case SmartFrame.App.Forms.Connection.CommunicationType.ETHERNET: return CommunicationHelper.DeviceType.ETHERNET;
                case SmartFrame.App.Forms.Connection.CommunicationType.VIRTUAL: return CommunicationHelper.DeviceType.VIRTUAL;
                case SmartFrame.App.Forms.Connection.CommunicationType.SMS_ETHERNET: return CommunicationHelper.DeviceType.UDP_ETHERNET;
                case SmartFrame.App.Forms.Connection.CommunicationType.REST: return CommunicationHelper.DeviceType.REST;
                default: return CommunicationHelper.DeviceType.UNDEFINED;
            }
        }
    }

    /// <summary>
    /// Application-wide values shared through static fields. Every field except
    /// ResourceDictionaryAero is not readonly, so an assignment anywhere changes the value for
    /// every later reader. The Font, Pen and brush objects are single shared instances, so callers
    /// must not dispose or alter them.
    /// </summary>
    public class EMCONSTS
    {
        /// <summary>
        /// Sorts by property path, ascending. "Value.Key" walks into each item's Value and sorts by
        /// that object's Key, not by the item's own Key.
        /// </summary>
        public static System.ComponentModel.SortDescription SortByKey = new System.ComponentModel.SortDescription("Key", System.ComponentModel.ListSortDirection.Ascending);
        public static System.ComponentModel.SortDescription SortByValueKey = new System.ComponentModel.SortDescription("Value.Key", System.ComponentModel.ListSortDirection.Ascending);

        public static int DISPLACEMENT = 150;

        public static int PROXY_DOT_RADIUS_DEFAULT = 7;
        public static Brush PROXY_DOT_BRUSH_UNDEFINED = Brushes.Gray;
        public static Brush PROXY_DOT_BRUSH_OK = Brushes.LightGreen;
        public static Brush PROXY_DOT_BRUSH_ACCEPTABLE = Brushes.Yellow;
        public static Brush PROXY_DOT_BRUSH_NOTOK = Brushes.Red;

        public static Font PROXY_FONT_DEFAULT = new Font("Tahoma", 8, System.Drawing.FontStyle.Bold);
        /// <summary>
        /// Black at alpha 150 of 255, about 59 % opacity. This SolidBrush is created once during
        /// type initialisation and shared by all drawing code.
        /// </summary>
        public static Brush PROXY_TEXT_BACKGROUND_DEFAULT = new SolidBrush(Color.FromArgb(150, Color.Black));

        public static Brush PROXY_TEXT_BRUSH_DEFAULT = Brushes.White;
        public static Brush PROXY_TEXT_BRUSH_OK = Brushes.LightGreen;
        public static Brush PROXY_TEXT_BRUSH_ERROR = Brushes.Red;
        public static Brush PROXY_TEXT_BRUSH_INTERMEDIATE = Brushes.Orange;
        public static Brush PROXY_TEXT_BRUSH_UNDEFINED = Brushes.Gray;

        /// <summary>
        /// System.Drawing.Color is a struct, so readers get copies of these values, unlike the
        /// shared Brush objects above. Reassigning the static field still changes it for everyone.
        /// </summary>
        public static Color PROXY_TEXT_COLOR_DEFAULT = Color.White;
        public static Color PROXY_TEXT_COLOR_OK = Color.LightGreen;
        public static Color PROXY_TEXT_COLOR_ACCEPTABLE = Color.Yellow;
        public static Color PROXY_TEXT_COLOR_ERROR = Color.Red;
        public static Color PROXY_TEXT_COLOR_INTERMEDIATE = Color.Orange;
        public static Color PROXY_TEXT_COLOR_UNDEFINED = Color.Gray;

        /// <summary>
        /// The _50 field uses alpha 50 of 255 (about 20 % opacity). The _100 field uses alpha 140
        /// (about 55 %).
        /// </summary>
        public static Color PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_50 = Color.FromArgb(50, Color.Black);
        public static Color PROXY_TEXT_BACKGROUND_COLOR_TRANSPARENT_100 = Color.FromArgb(140, Color.Black);

        public static Color PROXY_SPRITE_COLOR_KEEPORIGINAL = Color.FromArgb(255, 255, 255, 255);
        public static Color PROXY_SPRITE_COLOR_TRANSPARENT_0 = Color.FromArgb(0, 255, 255, 255);

        public static Color PROXY_COLOR_DISPLACEMENT = Color.Red;
        public static Pen PROXY_PEN_DISPLACEMENT = new Pen(Brushes.Red,2f);

        public static System.Windows.Media.Brush PROXY_TEXT_MEDIABRUSH_ERROR = System.Windows.Media.Brushes.Red;

        /// <summary>
        /// These three SolidColorBrush objects are created unfrozen during type initialisation.
        /// They therefore belong to the thread that runs EMCONSTS's initialiser and throw when
        /// touched from another thread. The predefined System.Windows.Media.Brushes values used
        /// elsewhere are frozen and have no such tie.
        /// </summary>
        public static System.Windows.Media.Brush TOOLTIP_BRUSH_CRUCIAL_0 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
        public static System.Windows.Media.Brush TOOLTIP_BRUSH_CRUCIAL_1 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Orange);
        public static System.Windows.Media.Brush TOOLTIP_BRUSH_CRUCIAL_2 = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

        /// <summary>
        /// Shared float arrays, so an element written by one caller is seen by all. DASHES_SOLID
        /// holds a single entry, not a pair.
        /// </summary>
        public static float[] DASHES_LONG = { 6, 2 };
        public static float[] DASHES_MIDDLE = { 4, 2 };
        public static float[] DASHES_SHORT = { 2, 2 };
        public static float[] DASHES_SOLID = { 1 };

        public static System.Windows.Media.Brush WIZARD_BACKGROUND_DEFAULT = System.Windows.Media.Brushes.White;
        public static System.Windows.Media.Brush WIZARD_BACKGROUND_ERROR = System.Windows.Media.Brushes.Salmon;
        public static System.Windows.Media.Brush WIZARD_BACKGROUND_DRAGGED = System.Windows.Media.Brushes.LightGray;

        public static System.Windows.Media.Brush WIZARD_TEXTCOLOR_DEFAULT = System.Windows.Media.Brushes.Black;
        public static System.Windows.Media.Brush WIZARD_TEXTCOLOR_ERRROR = System.Windows.Media.Brushes.Red;

        /// <summary>
        /// Setting Source loads the theme dictionary from the PresentationFramework.Aero assembly
        /// during type initialisation. If that load fails, the exception surfaces as a
        /// TypeInitializationException on the first use of any EMCONSTS field, not just this one.
        /// </summary>
        public static readonly System.Windows.ResourceDictionary ResourceDictionaryAero = new System.Windows.ResourceDictionary { Source = new Uri("pack://application:,,,/PresentationFramework.Aero;V3.0.0.0;31bf3856ad364e35;component\\themes/aero.normalcolor.xaml", UriKind.RelativeOrAbsolute) };

        /// <summary>
        /// The pen's SolidColorBrush is unfrozen, so this pen has the same thread tie as the
        /// tooltip brushes.
        /// </summary>
        public static System.Windows.Media.Pen MEDIAPEN_RED = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), 1);

        public static uint BASE_IDENT_KOMPASS = 0x434;
        public static uint BASE_IDENT_TRACKED_OBJECTS = 0x500;
        public static uint OFFSET_IDENT_TRACKED_OBJECTS = 0x80;

        public static int COPROCESSOR_BASEID = 0x34;

        /// <summary>
        /// Each status flag is a single bit (13, 14 and 15), so they combine with | and are tested
        /// with &amp;. All three set give 0xE000.
        /// </summary>
        public static int SYSTEM_STATUS_MAG_CALIBRATED = 0x2000;
        public static int SYSTEM_STATUS_ACC_CALIBRATED = 0x4000;
        public static int SYSTEM_STATUS_GYRO_CALIBRATED =0x8000 ;

        public static float MAX_BUFFERCOUNT = 90.0f;

        /// <summary>
        /// NONE is 0, and every other coprocessor flag is a distinct single bit (1, 2, 3, 4, 5, 7
        /// and 12), so a mask is an OR of them. For example, TIME | SERIALNUMBER = 0x0002 | 0x0008
        /// = 0x000A.
        /// </summary>
        public static int FLAG_COPROCESSORSTATUS_NONE = 0;
        public static int FLAG_COPROCESSORSTATUS_TIME = 0x0002;
        public static int FLAG_COPROCESSORSTATUS_FIRMWAREVERSION = 0x0004;
        public static int FLAG_COPROCESSORSTATUS_SERIALNUMBER = 0x0008;
        public static int FLAG_COPROCESSORSTATUS_TEMPERATUR = 0x0010;
        public static int FLAG_COPROCESSORSTATUS_ETHERNETSTATUS = 0x0020;
        public static int FLAG_COPROCESSORSTATUS_TASKSTATUS = 0x0080;
        public static int FLAG_COPROCESSORSTATUS_DATARECORDERSTATUS = 0x1000;

        /// <summary>
        /// The addends are disjoint bit masks, so their sum equals their OR. 0x1FF (bits 0 to 8) +
        /// 0x400 + 0x800 = 0xDFF, decimal 3583, with bit 9 (0x200) left clear.
        /// </summary>
        public static int FLAG_TMIBSTATUS_DEFAULT = 0x1FF + 0x0400 + 0x0800;

        public static int ANGLE_MAX_DIFF = 1;
        public static int ANGLE_RANGE_ABSOLUTE = 5;
        public static int ANGLE_FINE_FACTOR = 10;
        public static int MAX_DISTANCE = 10;

        public static int TRACKED_OBJECTS_NEEDED = 1500;

        /// <summary>
        /// Composite format strings for string.Format: 3.14159 gives "3.1" and "3.14". The decimal
        /// separator follows the current culture unless a format provider is passed.
        /// </summary>
        public static string FORMATSTRING_FLOAT_1DECIMAL = "{0:0.0}";
        public static string FORMATSTRING_FLOAT_2DECIMALS = "{0:0.00}";

        /// <summary>
        /// Accepts an optional lowercase "0x" prefix followed by at least one hex digit. "0x3F8"
        /// and "3f8" match, while "0X3F8", "0x" and an empty string do not. $ also matches before
        /// one trailing newline, so "3F8\n" passes.
        /// </summary>
        public static Regex REGEX_HEX = new Regex("^(0x)?[0-9a-fA-F]+$");

        public static string EMAILADRESS_RECORDING = "recordings@vendor.example";

        /// <summary>
        /// Each video path below is concatenated once, during type initialisation, so reassigning
        /// PATH_VIDEOFILES later leaves them unchanged. The prefix is relative and ends in a
        /// backslash.
        /// </summary>
        public static string PATH_VIDEOFILES = "Videos" + @"\";
        public static string VIDEOFILENAME_INTRODUCTION = PATH_VIDEOFILES + "branetor_TrafficUI_01_CreateProject.mp4";
        public static string VIDEOFILENAME_MAP = PATH_VIDEOFILES + "branetor_TrafficUI_02_Location.mp4";
        public static string VIDEOFILENAME_OVERLAY = PATH_VIDEOFILES + "branetor_TrafficUI_03_OverlayPicture.mp4";
        public static string VIDEOFILENAME_LANES = PATH_VIDEOFILES + "branetor_TrafficUI_05_Lanes.mp4";
        public static string VIDEOFILENAME_SENSORS = PATH_VIDEOFILES + "branetor_TrafficUI_04_SensorPosition.mp4";
        public static string VIDEOFILENAME_ZONES = PATH_VIDEOFILES + "branetor_TrafficUI_06_Zones.mp4";
        public static string VIDEOFILENAME_TRIGGERS = PATH_VIDEOFILES + "branetor_TrafficUI_07_EventTrigger.mp4";
        public static string VIDEOFILENAME_STATISTICS = PATH_VIDEOFILES + "branetor_TrafficUI_08_Statistics.mp4";
        public static string VIDEOFILENAME_COVERAGE = PATH_VIDEOFILES + "branetor_TrafficUI_09_CoverageCheck.mp4";
        public static string VIDEOFILENAME_MOUNTINGPLAN = PATH_VIDEOFILES + "Branetor_Traffic_Radar_Easy_Mode_Software_09 - Help-Lines.mp4";
        public static string VIDEOFILENAME_PREREQUISITES = PATH_VIDEOFILES + "EM_EthernetPrerequisites.mp4";
        public static string VIDEOFILENAME_TOPOLOGY = PATH_VIDEOFILES + "branetor_TrafficUI_10_Connections.mp4";
        public static string VIDEOFILENAME_TEST = PATH_VIDEOFILES + "branetor_TrafficUI_11_CommunicationTest.mp4";
        public static string VIDEOFILENAME_ELEVATION_ROLL = PATH_VIDEOFILES + "branetor_TrafficUI_12_ElevationRoll.mp4";
        public static string VIDEOFILENAME_FINETUNING = PATH_VIDEOFILES + "branetor_TrafficUI_13_Azimuth.mp4";
    }

    /// <summary>
    /// Carries the name of a changed property together with its new and old integer check values.
    /// </summary>
    public class CompassCheckChangedEventArgs : EventArgs
    {
        public string PropertyName { get; set; }
        public int NewCheck { get; set; }
        public int OldCheck { get; set; }

        public CompassCheckChangedEventArgs(string propertyName, int newCheck, int oldCheck)
        {
            this.PropertyName = propertyName;
            this.NewCheck = newCheck;
            this.OldCheck = oldCheck;
        }
    }

    /// <summary>
    /// Sends CAN free messages through a TDataSource of SFCommand. The silence-toggle and change-ID
    /// methods funnel into SendFreeMessage(int, string, string[]), which builds and logs a
    /// CANFreeMessage. That overload passes it to SendFreeMessage(CANFreeMessage), which raises it
    /// as a command. The serial-based methods send eight bytes as decimal strings.
    /// </summary>
    public class FreeMessageHelper : IDisposable
    {
        /// <summary>
        /// Null after Dispose or when constructed with null. The single-message overload then skips
        /// raising, so the command is built and dropped.
        /// </summary>
        private TDataSource<SFCommand> CommandOutput { get; set; }

        public FreeMessageHelper(TDataSource<SFCommand> output)
        {
            this.CommandOutput = output;
        }

        /// <summary>
        /// Wraps the message as the only parameter of a CAN_SEND_FREE_MESSAGE command. The message
        /// itself is not logged here.
        /// </summary>
        public void SendFreeMessage(SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage message)
        {
            SFCommand command = new SFCommand(SFCommandSwitch.CAN_SEND_FREE_MESSAGE);
            command.Parameters.Add(message);
            if (CommandOutput != null)
                CommandOutput.RaiseNewDataEvent(new DataEventArgs(command));
        }

        /// <summary>
        /// Sets Length to the decimal count of data, so three entries give "3", and takes the bus
        /// text from CommandUtil.Bus. data and ident must not be null, because Length, string.Join
        /// and PadLeft read them before anything is sent.
        /// </summary>
        public void SendFreeMessage(int busNr, string ident, string[] data)
        {
            SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage freeMessage = new SmartFrame.Modules.View.CANFreeMessage.CANFreeMessage();
            freeMessage.CANNumber = CommandUtil.Bus(busNr);
            freeMessage.Identifier = ident;
            freeMessage.DataBytes = data;
            freeMessage.Length = data.Length.ToString();
            // Logs before the null check on CommandOutput, so a log line appears even when nothing
            // is sent.
            LogFileManager.Log("Free  send " + freeMessage.CANNumber.PadLeft(6) + ", Ident " + freeMessage.Identifier.PadLeft(5) + " [" + string.Join(", ", data) + "]");
            SendFreeMessage(freeMessage);
        }

        /// <summary>
        /// Packs the low 24 bits of each serial, least significant byte first, after two zero
        /// bytes. For example, rfSerial 0x0A0B0C and dspSerial 0x123456 give "0", "0", "12", "11",
        /// "10", "86", "52", "18". Bits above 23 are dropped.
        /// </summary>
        public void SendSilenceToggle(int busNr, uint dspSerial, uint rfSerial)
        {
            SendSilenceToggle(busNr, new string[8] { "0", "0", (rfSerial & 0xff).ToString(), ((rfSerial >> 8) & 0xff).ToString(), ((rfSerial >> 16) & 0xff).ToString(), (dspSerial & 0xff).ToString(), ((dspSerial >> 8) & 0xff).ToString(), ((dspSerial >> 16) & 0xff).ToString() });
        }

        /// <summary>
        /// Splits on single spaces and reverses the order, so "1 2 3" is sent as "3", "2", "1".
        /// Repeated spaces yield empty entries, and the entry count becomes the message Length.
        /// </summary>
        public void SendSilenceToggle(int busNr, string destination)
        {
            SendSilenceToggle(busNr, destination.Split(' ').Reverse().ToArray());
        }

        /// <summary>
        /// Every silence-toggle form ends here, with the fixed identifier string.
        /// </summary>
        public void SendSilenceToggle(int busNr, string[] data)
        {
            SendFreeMessage(busNr, "0x3F3", data);
        }

        /// <summary>
        /// Reuses the serial layout of serialsToByteArray and puts the new ID in byte 0. The log
        /// shows the bytes in hex, while they are sent as decimal strings.
        /// </summary>
        public void SendChangeID(int busNr, uint dspSerial, uint rfSerial, int newID)
        {
            byte[] data = serialsToByteArray(dspSerial, rfSerial);
            // The cast keeps only the low 8 bits of newID, so 300 becomes 44 in the default
            // unchecked context. It overwrites the zero the shared layout places in byte 0.
            data[0] = (byte)newID;
            // X2 prints each byte as two uppercase hex digits, for example 44 as "2C".
            LogFileManager.Log("ChangeID " + CommandUtil.Bus(busNr).PadLeft(6) + " => [" + data[0].ToString("X2") + ", " + data[1].ToString("X2") + ", " + data[2].ToString("X2") + ", " + data[3].ToString("X2") + ", " + data[4].ToString("X2") + ", " + data[5].ToString("X2") + ", " + data[6].ToString("X2") + ", " + data[7].ToString("X2") + "]");
            SendFreeMessage(busNr, "0x3F8", byteArrayToStringArray(data));
        }

        /// <summary>
        /// Puts newID, a zero, the low 24 bits of dspSerial (least significant byte first) and
        /// oldID into bytes 0 to 5. It then appends a CRC16 of those six bytes, low byte first, so
        /// a CRC of 0xABCD is stored as 0xCD then 0xAB. It uses the same identifier string as
        /// SendChangeID.
        /// </summary>
        public void SendChangeCoProcessorID(int busNr, uint dspSerial, byte oldID, byte newID)
        {
            byte[] data = new byte[8];
            data[0] = newID;
            data[1] = 0;
            data[2] = (byte)(dspSerial & 0xff);
            data[3] = (byte)((dspSerial >> 8) & 0xff);
            data[4] = (byte)((dspSerial >> 16) & 0xff);
            data[5] = oldID;
            // The CRC covers only bytes 0 to 5. It must be computed after those bytes are filled
            // and before bytes 6 and 7 are written.
            ushort crcVal = LegacyCRC.CalcCRC16(new List<byte>(data.Take(6)));
            data[6] = (byte)(crcVal & 0xff);
            data[7] = (byte)((crcVal >> 8) & 0xff);

            LogFileManager.Log("ChangeCoProID " + CommandUtil.Bus(busNr).PadLeft(6) + " => [" + data[0].ToString("X2") + ", " + data[1].ToString("X2") + ", " + data[2].ToString("X2") + ", " + data[3].ToString("X2") + ", " + data[4].ToString("X2") + ", " + data[5].ToString("X2") + ", " + data[6].ToString("X2") + ", " + data[7].ToString("X2") + "]");
            SendFreeMessage(busNr, "0x3F8", byteArrayToStringArray(data));
        }
        #region Helpers

        /// <summary>
        /// Layout shared with SendChangeID: bytes 0 and 1 are zero, bytes 2 to 4 hold rfSerial and
        /// bytes 5 to 7 hold dspSerial, each least significant byte first. The top 8 bits of both
        /// serials are dropped.
        /// </summary>
        private byte[] serialsToByteArray(uint dspSerial, uint rfSerial)
        {
            return new byte[8] { 0, 0, (byte)(rfSerial & 0xff), (byte)((rfSerial >> 8) & 0xff), (byte)((rfSerial >> 16) & 0xff), (byte)(dspSerial & 0xff), (byte)((dspSerial >> 8) & 0xff), (byte)((dspSerial >> 16) & 0xff) };
        }

        private String[] serialsToStringArray(uint dspSerial, uint rfSerial)
        {
            return new string[8] { "0", "0", (rfSerial & 0xff).ToString(), ((rfSerial >> 8) & 0xff).ToString(), ((rfSerial >> 16) & 0xff).ToString(), (dspSerial & 0xff).ToString(), ((dspSerial >> 8) & 0xff).ToString(), ((dspSerial >> 16) & 0xff).ToString() };
        }

        /// <summary>
        /// Converts each byte to its decimal text, for example 0x3F to "63", keeping order and
        /// length.
        /// </summary>
        private string[] byteArrayToStringArray(byte[] data)
        {
            string[] ret = new string[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                ret[i] = data[i].ToString();
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Only drops the reference to the output and disposes nothing itself. Later sends still
        /// log but raise no command.
        /// </summary>
        public void Dispose()
        {
            this.CommandOutput = null;
        }
    }

    /// <summary>
    /// Adds a status object and eight IPAddress settings, in Current/New pairs, to the base
    /// wrapper. All eight start as the shared IPAddress.None instance.
    /// </summary>
    public class ComHubEthernetWrapper : EthernetWrapper
    {
        private TMIBStatusWrapper status;

        public TMIBStatusWrapper Status
        {
            set
            {
                if (value != this.status)
                {
                    this.status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
            get
            {
                return status;
            }
        }

        private IPAddress addressSDLCCurrent = IPAddress.None;
        private IPAddress addressSDLCNew = IPAddress.None;
        private IPAddress addressForSDLCCurrent = IPAddress.None;
        private IPAddress addressForSDLCNew = IPAddress.None;
        private IPAddress subnetSDLCCurrent = IPAddress.None;
        private IPAddress subnetSDLCNew = IPAddress.None;
        private IPAddress gatewaySDLCCurrent = IPAddress.None;
        private IPAddress gatewaySDLCNew = IPAddress.None;

        public IPAddress NetworkAddressSDLCCurrent
        {
            get
            {
                return this.addressSDLCCurrent;
            }
            set
            {
                if (value != this.addressSDLCCurrent)
                {
                    this.addressSDLCCurrent = value;
                    this.NotifyPropertyChanged("NetworkAddressSDLCCurrent");
                }
            }
        }
        public IPAddress NetworkAddressSDLCNew
        {
            get
            {
                return this.addressSDLCNew;
            }
            set
            {
                if (value != this.addressSDLCNew)
                {
                    this.addressSDLCNew = value;
                    this.NotifyPropertyChanged("NetworkAddressSDLCNew");
                }
            }
        }

        public IPAddress NetworkAddressForSDLCCurrent
        {
            get
            {
                return this.addressForSDLCCurrent;
            }
            set
            {
                if (value != this.addressForSDLCCurrent)
                {
                    this.addressForSDLCCurrent = value;
                    this.NotifyPropertyChanged("NetworkAddressForSDLCCurrent");
                }
            }
        }

        public IPAddress NetworkAddressForSDLCNew
        {
            get
            {
                return this.addressForSDLCNew;
            }
            set
            {
                if (value != this.addressForSDLCNew)
                {
                    this.addressForSDLCNew = value;
                    this.NotifyPropertyChanged("NetworkAddressForSDLCNew");
                }
            }
        }

        public IPAddress SubnetSDLCCurrent
        {
            get
            {
                return this.subnetSDLCCurrent;
            }
            set
            {
                if (value != this.subnetSDLCCurrent)
                {
                    this.subnetSDLCCurrent = value;
                    this.NotifyPropertyChanged("SubnetSDLCCurrent");
                }
            }
        }
        public IPAddress SubnetSDLCNew
        {
            get
            {
                return this.subnetSDLCNew;
            }
            set
            {
                if (value != this.subnetSDLCNew)
                {
                    this.subnetSDLCNew = value;
                    this.NotifyPropertyChanged("SubnetSDLCNew");
                }
            }
        }

        public IPAddress GatewaySDLCCurrent
        {
            get
            {
                return this.gatewaySDLCCurrent;
            }
            set
            {
                if (value != this.gatewaySDLCCurrent)
                {
                    this.gatewaySDLCCurrent = value;
                    this.NotifyPropertyChanged("GatewaySDLCCurrent");
                }
            }
        }
        public IPAddress GatewaySDLCNew
        {
            get
            {
                return this.gatewaySDLCNew;
            }
            set
            {
                if (value != this.gatewaySDLCNew)
                {
                    this.gatewaySDLCNew = value;
                    this.NotifyPropertyChanged("GatewaySDLCNew");
                }
            }
        }
    }

    /// <summary>
    /// Base for device network wrappers. Each setting is held as a Current value and a New value,
    /// each exposed as its own notified property. IPToUse exposes the New address. Until assigned,
    /// Key is -1, UnitType is Unknown, both ports are 55555, both target ports are 60001 and both
    /// targets are 0x01000001.
    /// </summary>
    public abstract class EthernetWrapper : INotifyPropertyChangedImpl
    {
        private int key = -1;

        private UnitType unitType = UnitType.Unknown;
        private string deviceName = string.Empty;
        private NetworkAddress addressCurrent = NetworkAddress.None;
        private NetworkAddress addressNew = NetworkAddress.None;
        private bool isNetworkAddressValid = true;
        private uint portCurrent = 55555;
        private uint portNew = 55555;
        private bool changeNetworkSettings = false;

        private uint targetCurrent = 0x01000001;
        private uint targetNew = 0x01000001;

        private bool isServer = false;

        private uint targetPortCurrent = 60001;
        private uint targetPortNew = 60001;
        private IPAddress targetIPCurrent = IPAddress.None;
        private IPAddress targetIPNew = IPAddress.None;
        private string deviceTypeTag = "";
        #region Properties

        public int Key
        {
            set
            {
                if (!value.Equals(this.key))
                {
                    this.key = value;
                    this.NotifyPropertyChanged("Key");
                }
            }
            get
            {
                return key;
            }
        }

        public UnitType UnitType
        {
            set
            {
                if (this.unitType != value)
                {
                    this.unitType = value;
                    this.NotifyPropertyChanged("UnitType");
                }
            }
            get
            {
                return unitType;
            }
        }
        /// <summary>
        /// The value must not be null. Equals is called on it, so a null assignment throws
        /// NullReferenceException before anything is stored.
        /// </summary>
        public string DeviceName
        {
            set
            {
                if (!value.Equals(this.deviceName))
                {
                    this.deviceName = value;
                    NotifyPropertyChanged("DeviceName");
                }
            }
            get
            {
                return deviceName;
            }
        }

        public NetworkAddress NetworkAddressCurrent
        {
            set
            {
                if (value != this.addressCurrent)
                {
                    this.addressCurrent = value;
                    NotifyPropertyChanged("NetworkAddressCurrent");
                }
            }
            get
            {
                return addressCurrent;
            }
        }

        public NetworkAddress NetworkAddressNew
        {
            set
            {
                if (value != this.addressNew)
                {
                    this.addressNew = value;
                    NotifyPropertyChanged("NetworkAddressNew");
                }
            }
            get
            {
                return addressNew;
            }
        }

        /// <summary>
        /// Builds a new one-element list on each read, so callers that change the list leave the
        /// wrapper untouched. Being virtual, it lets subclasses return more addresses.
        /// </summary>
        public virtual List<NetworkAddress> IPToUse
        {
            get
            {
                return new List<NetworkAddress>() { NetworkAddressNew };
            }
        }

        /// <summary>
        /// Starts true, so an untouched wrapper reports its address as valid.
        /// </summary>
        public bool IsNetworkAddressValid
        {
            set
            {
                if (value != this.isNetworkAddressValid)
                {
                    this.isNetworkAddressValid = value;
                    NotifyPropertyChanged("IsNetworkAddressValid");
                }
            }
            get
            {
                return isNetworkAddressValid;
            }
        }

        public uint PortCurrent
        {
            set
            {
                if (!value.Equals(this.portCurrent))
                {
                    this.portCurrent = value;
                    NotifyPropertyChanged("PortCurrent");
                }
            }
            get { return this.portCurrent; }
        }

        public uint PortNew
        {
            set
            {
                if (!value.Equals(this.portNew))
                {
                    this.portNew = value;
                    NotifyPropertyChanged("PortNew");
                }
            }
            get { return this.portNew; }
        }

        public uint TargetCurrent
        {
            set
            {
                if (!value.Equals(this.targetCurrent))
                {
                    this.targetCurrent = value;
                    this.NotifyPropertyChanged("TargetCurrent");
                }
            }
            get
            {
                return this.targetCurrent;
            }
        }

        public uint TargetNew
        {
            set
            {
                if (!value.Equals(this.targetNew))
                {
                    this.targetNew = value;
                    this.NotifyPropertyChanged("TargetNew");
                }
            }
            get
            {
                return this.targetNew;
            }
        }

        public bool ChangeNetworkSettings
        {
            set
            {
                if (ChangeNetworkSettings != value)
                {
                    this.changeNetworkSettings = value;
                    NotifyPropertyChanged("ChangeNetworkSettings");
                }
            }
            get
            {
                return this.changeNetworkSettings;
            }
        }

        public bool IsServer
        {
            set
            {
                if (IsServer != value)
                {
                    this.isServer = value;
                    NotifyPropertyChanged("IsServer");
                }
            }
            get
            {
                return this.isServer;
            }
        }

        public uint TargetPortCurrent
        {
            set
            {
                if (!value.Equals(this.targetPortCurrent))
                {
                    this.targetPortCurrent = value;
                    this.NotifyPropertyChanged("TargetPortCurrent");
                }
            }
            get
            {
                return this.targetPortCurrent;
            }
        }

        public uint TargetPortNew
        {
            set
            {
                if (!value.Equals(this.targetPortNew))
                {
                    this.targetPortNew = value;
                    this.NotifyPropertyChanged("TargetPortNew");
                }
            }
            get
            {
                return this.targetPortNew;
            }
        }

        public IPAddress TargetIPCurrent
        {
            set
            {
                if (value != this.targetIPCurrent)
                {
                    this.targetIPCurrent = value;
                    this.NotifyPropertyChanged("TargetIPCurrent");
                }
            }
            get
            {
                return this.targetIPCurrent;
            }
        }

        public IPAddress TargetIPNew
        {
            set
            {
                if (value != this.targetIPNew)
                {
                    this.targetIPNew = value;
                    this.NotifyPropertyChanged("TargetIPNew");
                }
            }
            get
            {
                return this.targetIPNew;
            }
        }

        public string DeviceTypeTag
        {
            set
            {
                if (this.deviceTypeTag != value)
                {
                    this.deviceTypeTag = value;
                    this.NotifyPropertyChanged("DeviceTypeTag");
                }
            }
            get
            {
                return this.deviceTypeTag;
            }
        }

        public bool CanSwitchServer {
            get { return false; }
            set
            {
                NotifyPropertyChanged("CanSwitchServer");
            }
        }
        #endregion

    }

    /// <summary>
    /// Adds a sensor status object to the base wrapper, notified under "Status" like the hub
    /// wrapper's own status.
    /// </summary>
    public class SensorEthernetWrapper : EthernetWrapper
    {
        private SensorStatusWrapper status;

        public SensorStatusWrapper Status
        {
            set
            {
                if (value != this.status)
                {
                    this.status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
            get
            {
                return status;
            }
        }
    }

    /// <summary>
    /// Network settings common to all devices, gathered from three connection-settings objects.
    /// Every property keeps a Current and a New copy.
    /// </summary>
    public class GlobalEthernetSettings : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Seeds both copies of each pair with the same value, so New equals Current until it is
        /// edited. Each chained assignment runs right to left, so New is set first. The field
        /// initializers below run before this body even though they are declared later. A null
        /// argument throws NullReferenceException.
        /// </summary>
        public GlobalEthernetSettings(MoxaOnCellConnectionSettings moxaSettings, SMSEthernetConnectionSettings smsEthSettings, TMIBServerSettings serverSettings)
        {
            this.TargetNetworkAddressCurrent = this.TargetNetworkAddressNew = moxaSettings.NetworkAddress;
            this.TargetPortCurrent = this.TargetPortNew = moxaSettings.Port;

            this.MCGAddressCurrent = this.MCGAddressNew = smsEthSettings.MultiCastAddress;
            this.MCGPortCurrent = this.MCGPortNew = smsEthSettings.MulticastPort;

            this.SubnetCurrent = this.SubnetNew = serverSettings.SubnetMask;
            this.GatewayCurrent = this.GatewayNew = serverSettings.Gateway;
        }

        #region Targets
        /// <summary>
        /// The constructor assigns every property, so these None and uint.MaxValue defaults are
        /// replaced before outside code can read them.
        /// </summary>
        private NetworkAddress targetAddressCurrent = NetworkAddress.None;

        public NetworkAddress TargetNetworkAddressCurrent
        {
            set
            {
                if (value != this.targetAddressCurrent)
                {
                    this.targetAddressCurrent = value;
                    NotifyPropertyChanged("TargetNetworkAddressCurrent");
                }
            }
            get
            {
                return targetAddressCurrent;
            }
        }

        private NetworkAddress targetAdderessNew = NetworkAddress.None;

        public NetworkAddress TargetNetworkAddressNew
        {
            set
            {
                if (value != this.targetAdderessNew)
                {
                    this.targetAdderessNew = value;
                    NotifyPropertyChanged("TargetNetworkAddressNew");
                }
            }
            get
            {
                return targetAdderessNew;
            }
        }

        private IPAddress subnetCurrent = IPAddress.None;

        public IPAddress SubnetCurrent
        {
            set
            {
                if (value != this.subnetCurrent)
                {
                    this.subnetCurrent = value;
                    NotifyPropertyChanged("SubnetCurrent");
                }
            }
            get
            {
                return subnetCurrent;
            }
        }

        private IPAddress subnetNew = IPAddress.None;

        public IPAddress SubnetNew
        {
            set
            {
                if (value != this.subnetNew)
                {
                    this.subnetNew = value;
                    NotifyPropertyChanged("SubnetNew");
                }
            }
            get
            {
                return subnetNew;
            }
        }

        private IPAddress gatewayCurrent = IPAddress.None;

        public IPAddress GatewayCurrent
        {
            set
            {
                if (value != this.gatewayCurrent)
                {
                    this.gatewayCurrent = value;
                    NotifyPropertyChanged("GatewayCurrent");
                }
            }
            get
            {
                return gatewayCurrent;
            }
        }

        private IPAddress gatewayNew = IPAddress.None;

        public IPAddress GatewayNew
        {
            set
            {
                if (value != this.gatewayNew)
                {
                    this.gatewayNew = value;
                    NotifyPropertyChanged("GatewayNew");
                }
            }
            get
            {
                return gatewayNew;
            }
        }

        /// <summary>
        /// uint.MaxValue (4294967295) until the constructor copies the port from the first settings
        /// object.
        /// </summary>
        private uint targetPortCurrent = 0xFFFFFFFF;

        public uint TargetPortCurrent
        {
            set
            {
                if (!value.Equals(this.targetPortCurrent))
                {
                    this.targetPortCurrent = value;
                    NotifyPropertyChanged("TargetPortCurrent");
                }
            }
            get
            {
                return this.targetPortCurrent;
            }
        }

        private uint targetPortNew = 0xFFFFFFFF;

        public uint TargetPortNew
        {
            set
            {
                if (!value.Equals(this.targetPortNew))
                {
                    this.targetPortNew = value;
                    NotifyPropertyChanged("TargetPortNew");
                }
            }
            get
            {
                return this.targetPortNew;
            }
        }
        #endregion

        #region MultiCast

        /// <summary>
        /// Multicast group address and port, seeded from smsEthSettings' MultiCastAddress and
        /// MulticastPort.
        /// </summary>
        private NetworkAddress mcgAddressCurrent = NetworkAddress.None;

        public NetworkAddress MCGAddressCurrent
        {
            set
            {
                if (value != this.mcgAddressCurrent)
                {
                    this.mcgAddressCurrent = value;
                    NotifyPropertyChanged("MCGAddressCurrent");
                }
            }
            get
            {
                return mcgAddressCurrent;
            }
        }

        private NetworkAddress mcgAdderessNew = NetworkAddress.None;

        public NetworkAddress MCGAddressNew
        {
            set
            {
                if (value != this.mcgAdderessNew)
                {
                    this.mcgAdderessNew = value;
                    NotifyPropertyChanged("MCGAddressNew");
                }
            }
            get
            {
                return mcgAdderessNew;
            }
        }

        /// <summary>
        /// Like the target ports, starts at uint.MaxValue and is overwritten by the constructor.
        /// </summary>
        private uint mcgPortCurrent = 0xFFFFFFFF;

        public uint MCGPortCurrent
        {
            set
            {
                if (!value.Equals(this.mcgPortCurrent))
                {
                    this.mcgPortCurrent = value;
                    NotifyPropertyChanged("MCGPortCurrent");
                }
            }
            get
            {
                return this.mcgPortCurrent;
            }
        }

        private uint mcgPortNew = 0xFFFFFFFF;

        public uint MCGPortNew
        {
            set
            {
                if (!value.Equals(this.mcgPortNew))
                {
                    this.mcgPortNew = value;
                    NotifyPropertyChanged("MCGPortNew");
                }
            }
            get
            {
                return this.mcgPortNew;
            }
        }
        #endregion
    }
}
