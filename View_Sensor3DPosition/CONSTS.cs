/*
 * Shared constants: CAN identifiers, the coprocessor status bit masks decoded by Sensor3DPosition,
 * the "ID" marker parsed by Helper, and timing and buffer limits.
 */
using System.Linq;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    public class CONSTS
    {
        public const int CANIDENT_TRACKEDOBJECT = 0x500;
        public const int CANIDENT_KOMPASSMODULE = 0x434;
        public const int CANIDENT_COPROCESSORID = 0x34;

        public const string FORMATSTRING_FLOAT_2DECIMALS = "{0:0.00}";

        public const string DEFAULT_NAME = "UMRR-";

        public const string ID = "ID";

        //FlagValues from Coprocessor
        public const int SYSTEM_STATUS_MAG_CALIBRATED = 0x2000;
        public const int SYSTEM_STATUS_ACC_CALIBRATED = 0x4000;
        public const int SYSTEM_STATUS_GYRO_CALIBRATED = 0x8000;
        //Thresholds in ms
        public const int COMMUNICATION_ERROR_THREASHOLD = 200;
        /// <summary>
        /// This buffer count means 100 % calibration progress; it is a float so the progress ratio
        /// isn't integer-divided.
        /// </summary>
        public const float MAX_BUFFERCOUNT = 90.0f;
    }
}
