namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Command indices for the general configuration section 1000.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Section id for general commands; forAllSections below uses a different meaning from
        /// these indices.
        /// </summary>
        public const int Section = 1000;

        /// <summary>
        /// Command indices of section 1000; each value must stay unique within the section.
        /// </summary>
        public const int AccelerometerCalibration = 341;
        public const int ResetSensor = 342;
        public const int PDIRequestor = 343;
        public const int Save = 344;
        public const int ResetParameter = 345;
        public const int DefaultParameter = 346;
        public const int SetTime = 347;
        /// <summary>
        /// Index 1 lies far below the other command indices of this section.
        /// </summary>
        public const int Reset_DelayApp = 1;
        public const int OrientationFaultDetect = 36;
        public const int CRCCheck = 307;
        public const int EEPROMReset = 340;
        public const int AppTMPolling = 348;
        public const int ResetStatistics = 349;
        public const int StartRecordData = 350;
        public const int StopRecordData = 351;

        /// <summary>
        /// Used to fetch prototype of commands that can be executed in every
        /// subsection. If the subsection is anything except zero these commands
        /// must be ignored.
        /// </summary>
        public const uint forAllSections = 4294967295;
    }

    /// <summary>
    /// Top level FSM Commands
    /// </summary>
    public static class TopLevelFSMCommands
    {
        /// <summary>
        /// Section id 2101; operation mode and write enable or disable of FSMCore0 params sit at
        /// indices 1 to 3.
        /// </summary>
        public const int Section = 2101;

        /// <summary>Operation mode </summary>
        public const int FSMCore0OpMode = 1;

        /// <summary>Disable write access to FSM FSMCore0 params </summary>
        public const int FSMCore0ParamWrDisable = 2;

        /// <summary>Enable write access to FSM FSMCore0 params </summary>
        public const int FSMCore0ParamWrEnable = 3;
    }

    /// <summary>
    /// Commands of section 2100 for exporting the static data block.
    /// </summary>
    public static class StaticDataExportCommands
    {
        /// <summary>
        /// Section id 2100 of the static data export commands.
        /// </summary>
        public const int Section = 2100;

        /// <summary>Start of "Static Data Block" - Export (send params via CAN).
        /// After this command external FW gets an CAN Message for this type az donotificaiton event</summary>
        public const int StaticDataStartExport = 0;
    }
}
