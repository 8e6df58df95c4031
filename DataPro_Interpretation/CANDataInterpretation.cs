using SmartFrame;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Modules.DataPro.Interpretation.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Class CANDataInterpretation.
    /// </summary>
    public class CANDataInterpretation
    {
        private InterpretationSettings settings;
        /// <summary>
        /// The interpretation masks per bus
        /// </summary>
        private Dictionary<int, CANInterpretationMask> canInterpretationAll;
        /// <summary>
        /// The read sensor definitions
        /// </summary>
        private List<ReadSensorDefinition> readSensorDefinitionList;
        /// <summary>
        /// The read message definitions
        /// </summary>
        private List<ReadMessageDefinition> readMessageDefinitionList;
        /// <summary>
        /// The messages that trigger a new frame
        /// </summary>
        private List<MessageInterpretationMask> newFrameTriggerMessages;
        /// <summary>
        /// The command output
        /// </summary>
        private SFCommandSource commandOutput;
        /// <summary>
        /// Called with the interpreted data of a newly loaded CAN specification.
        /// </summary>
        public PreviewNewCANSpec PreviewCANSpec;
        /// <summary>
        /// Provides the device mapping.
        /// </summary>
        public GetDeviceMappingDelegate GetDeviceMapping;
        /// <summary>
        /// Provides the copy mode overrides.
        /// </summary>
        public GetCopyModesOverridesDelegate GetCopyModesOverrides;
        /// <summary>
        /// Gets the settings that are used by this instance.
        /// </summary>
        /// <value>The current settings.</value>
        public InterpretationSettings Settings
        {
            get { return this.settings; }
            set
            {
                //overwrite Sensor Names in settings
                if (this.settings?.GenericSensorSettingsList != null)
                {
                    // Clears the sensor names in the old settings before the swap. Null settings
                    // or lists are skipped.
                    HelperMethods.Instance.SetSensorNames(this.settings.GenericSensorSettingsList, null);
                }

                this.settings = value;
            }
        }
        /// <summary>
        /// The interpretation lock
        /// </summary>
        public object interpretationLock = new object();
        /// <summary>
        /// Set from the file header on each load. -1 means no file has been read yet.
        /// </summary>
        private int CANSpecVersion = -1;
        /// <summary>
        /// Gets or sets the CAN interfaces.
        /// </summary>
        /// <value>The CAN interfaces.</value>
        public Dictionary<short, ICANSpecInterface> Interfaces { get; private set; }
        /// <summary>
        /// Gets or sets the CAN message feature sets.
        /// </summary>
        /// <value>The CAN message feature sets.</value>
        public Dictionary<short, ICANSpecFeatureSet> FeatureSets { get; private set; }
        /// <summary>
        /// The interpreted data in process
        /// </summary>
        private InterpretedCANData interpretedDataInProcess = new InterpretedCANData();
        /// <summary>
        /// Gets or sets the interpreted data.
        /// </summary>
        /// <value>The interpreted data.</value>
        public InterpretedCANData InterpretedData { get; set; }
        internal InterpretedCANData CompleteSensorList { get; set; }

        /// <summary>
        /// The fallback can specification path
        /// </summary>
        private string FallbackCANSpecPath = @"\CANSpecs\TMConfigurator_generic_2G_EM.norvolin";
        /// <summary>
        /// The last channel frame signals
        /// </summary>
        private List<Signal> lastChannelFrameSignals = new List<Signal>();
        /// <summary>
        /// The lost targets per target list
        /// </summary>
        private Dictionary<int, int> lostTargetsPerTargetList = new Dictionary<int, int>();
        /// <summary>
        /// The numof added targets in frame
        /// </summary>
        private List<int> nofAddedTargetsInFrame = new List<int>();
        /// <summary>
        /// The dictionary of objects
        /// </summary>
        private Dictionary<Tuple<uint, uint>, uint> dictObjectNumbers = new Dictionary<Tuple<uint, uint>, uint>();
        /// <summary>
        /// The message signal lists
        /// </summary>
        private Dictionary<int, List<Signal>> messageSignalLists = new Dictionary<int, List<Signal>>();
        /// <summary>
        /// The words for uatresponse CRC
        /// </summary>
        private Dictionary<uint, List<ushort>> wordsForUATResponseCRC_dictionary = new Dictionary<uint, List<ushort>>();
        /// <summary>
        /// The calculated uatcr cs
        /// </summary>
        private Dictionary<uint, ushort> calculatedUATCRCs = new Dictionary<uint, ushort>();
        /// <summary>
        /// The cr cvalue for each target
        /// </summary>
        private Dictionary<uint, List<Tuple<ushort, ushort>>> crcValueForEachTarget_dictionary = new Dictionary<uint, List<Tuple<ushort, ushort>>>();
        /// <summary>
        /// Initializes a new instance of the <see cref="CANDataInterpretation"/> class.
        /// </summary>
        /// <param name="commandOutput">The command output.</param>
        public CANDataInterpretation(SFCommandSource commandOutput)
        {
            this.commandOutput = commandOutput;
            this.interpretedDataInProcess.ChannelList = new List<Signal>();
            this.interpretedDataInProcess.SensorList = new List<Sensor>();

            this.interpretedDataInProcess.NewCANSpecLoaded = false;
            newFrameTriggerMessages = new List<MessageInterpretationMask>();
            CompleteSensorList = new InterpretedCANData();
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            //clear sensor names in settings
            if (this.settings?.GenericSensorSettingsList != null)
            {
                HelperMethods.Instance.SetSensorNames(this.settings.GenericSensorSettingsList, null);
            }

            // Dispose may run more than once, because the in-process data is set to null after
            // disposal.
            if (this.interpretedDataInProcess != null)
            {
                this.interpretedDataInProcess.Dispose();
                this.interpretedDataInProcess = null;
            }

            if (Interfaces != null)
            {
                Interfaces.Clear();
            }
        }

        /// <summary>
        /// Gets the data interpreter.
        /// </summary>
        /// <value>The data interpreter.</value>
        internal IDataInterpreter DataInterpreter { get; private set; }
        /// <summary>
        /// Gets or sets the buffered NORVOLIN file.
        /// </summary>
        /// <value>The buffered NORVOLIN file.</value>
        private NORVOLINFile BufferedNORVOLINFile { get; set; }
        /// <summary>
        /// Gets the last manipulated NORVOLIN file.
        /// </summary>
        /// <value>The last manipulated NORVOLIN file.</value>
        public SmartFrame.Basic.CANSpec.NORVOLINFile LastManipulatedNORVOLINFile { get; private set; }
        /// <summary>
        /// Opens the specified file and loads the containing sensor definitions and enables the receiver to interpret the full contents.
        /// </summary>
        /// <param name="doManipulateGenericSensors">if set to <c>true</c> [do manipulate generic sensors].</param>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        /// <returns><c>true</c> if file opened and enabled successfully, <c>false</c> otherwise.</returns>
        internal bool LoadCSDFile(bool doManipulateGenericSensors, bool silent = true)
        {
            try
            {
                lock (interpretationLock)
                {
                    // Only the single configured file is loaded, although reading and merging
                    // accept a list.
                    List<string> fileNames = new List<string>() { settings.CANSpecificationFile };
                    List<byte[]> buffers = getCANSpecFilesContent(fileNames[0], silent);
                    //nothing to load
                    if (buffers == null || !buffers.Any())
                        return false;

                    // In-process data is cleared before reading, so a failed read leaves no mix of
                    // old and new definitions.
                    this.interpretedDataInProcess.NewCANSpecLoaded = false;
                    this.interpretedDataInProcess.ChannelList.Clear();
                    this.interpretedDataInProcess.SensorList.Clear();
                    ResetMessageSignalLists();

                    if (!readNORVOLINFile(fileNames, buffers))
                    {
                        if (!silent)
                            ErrorManager.Error(string.Format("{0}: {1}", Resources.err_CorruptedCANSpec, fileNames[0]));
                        return false;
                    }
                    // The masks are set to null here, so they are only built after generic sensor
                    // handling has had its chance to rewrite the definitions. HandleGenericSensors
                    // may set them to null again.
                    this.canInterpretationAll = null;
                    this.interpretedDataInProcess.Interfaces = Interfaces;
                    // PreviewCANSpec receives a clone, not the in-process object.
                    InterpretedData = this.interpretedDataInProcess.Clone() as InterpretedCANData;

                    ICANSpecDeviceMapping deviceMapping = null;
                    PreviewCANSpec?.Invoke(InterpretedData);

                    HandleGenericSensors(doManipulateGenericSensors, out deviceMapping);

                    if (this.canInterpretationAll == null)
                    {
                        this.canInterpretationAll = new Dictionary<int, CANInterpretationMask>();
                        CreateInterpreationMask(this.readMessageDefinitionList, this.readSensorDefinitionList);
                        InterpretedData = this.interpretedDataInProcess.Clone() as InterpretedCANData;
                    }
                    LastManipulatedNORVOLINFile = SmartFrame.Basic.CANSpec.NORVOLINFile.Create(BufferedNORVOLINFile, this.readSensorDefinitionList, this.readMessageDefinitionList);

                    InterpretedData.NewCANSpecLoaded = true;
                    // CompleteSensorList starts as a clone, so frame completion writes into
                    // separate sensor objects.
                    CompleteSensorList = this.interpretedDataInProcess.Clone() as InterpretedCANData;
                    CompleteSensorList.IsCompletedSensorList = true;
                    // One added-target counter per sensor definition, indexed by SensorNr.
                    this.InitNofAddedTargetList(this.readSensorDefinitionList.Count);
                    if (DoManipulateFrameTriggeringSensors != null)
                        DoManipulateFrameTriggeringSensors(this, EventArgs.Empty);

                    // The data interpreter gets the device mapping from HandleGenericSensors,
                    // which is null unless generic settings with a mapping were applied.
                    this.DataInterpreter = BufferedNORVOLINFile.GetDataInterpreter(deviceMapping);
                }
            }

            catch (Exception ex)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, SwitchLevel.Warning, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the CAN specification files content.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="silent">if set to <c>true</c> [silent].</param>
        /// <returns>List&lt;System.Byte[]&gt;.</returns>
        private List<byte[]> getCANSpecFilesContent(string fileName, bool silent = true)
        {
            string validFileName = getValidCANSpecFileName(fileName);
            if (validFileName == null)
            {
                ErrorManager.Warning(Resources.wrn_CANSpecnotfound + fileName, SwitchLevel.Info);
                string defaultNORVOLIN = checkForFallbackCANSpec();
                // The fallback is only offered interactively. In silent mode a missing file simply
                // returns null.
                if (!string.IsNullOrWhiteSpace(defaultNORVOLIN) && !silent)
                {
                    if (MessageBox.Show(string.Format(Resources.err_LoadDefaultCANSpec, fileName), Resources.err_CannotOpenCANSpec, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        validFileName = defaultNORVOLIN;
                    else
                        return null;
                }
                else
                {
                    if (!silent)
                        ErrorManager.Error(string.Format("{0}: {1}", Resources.err_InvalidCANSpecName, fileName));
                    return null;
                }
            }
            // Only .norvolin files are accepted, with case ignored, the fallback file included.
            if (!validFileName.EndsWith(".norvolin", StringComparison.OrdinalIgnoreCase))
            {
                ErrorManager.Error(string.Format("{0}: {1}", Resources.err_InvalidCANSpecFormat, validFileName), silent ? SwitchLevel.Info : SwitchLevel.Warning);
                return null;
            }
            fileName = validFileName;

            List<byte[]> Buffers = new List<byte[]>();
            FileStream CANSpecFile = null;
            try
            {

                //Read input file and fill buffer

                CANSpecFile = File.OpenRead(fileName);
                if (CANSpecFile == null)
                {
                    if (!silent)
                        ErrorManager.Error(string.Format("{0}: {1}", Resources.err_CannotOpenCANSpec, fileName));
                    return null;
                }

                CANSpecFile.Position = 0;
                byte[] Buffer = new byte[CANSpecFile.Length];
                // Reads the whole file into one buffer. Read errors fall into the empty catch,
                // which can leave an empty list, and the caller treats that as nothing to load.
                CANSpecFile.Read(Buffer, 0, (int)CANSpecFile.Length);
                Buffers.Add(Buffer);
            }
            catch { }
            finally
            {
                if (CANSpecFile != null)
                    CANSpecFile.Close();
            }
            return Buffers;
        }

        /// <summary>
        /// Gets the valid CAN specification file name for this device.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>System.String.</returns>
        public string getValidCANSpecFileName(string fileName)
        {
            string absPath = FileUtil.GetAbsolutePath(fileName, settings.RelativeCSDPath);

            //1.: Try absolute path to CANSpec file defined in the settings
            if (File.Exists(absPath))
            {
                return absPath;
            }
            else if (!settings.useDefinedCSDPathOnly && !settings.isCalibrationApp)
            {
                // Only the file name is kept for the search in the application folder, its
                // CANSpecs subfolder, and below DesktopFiles.
                if (fileName.Contains("\\"))
                    fileName = Path.GetFileName(fileName);

                string appFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                //2.: Check if the CANSpec is located in the application folder
                string pathFileName = appFolder + "\\" + fileName;
                if (File.Exists(pathFileName))
                {
                    return pathFileName;
                }
                //3.: Check if the CANSpec is located in the subfolder CANSpecs of the application folder.
                pathFileName = appFolder + "\\CANSpecs\\" + fileName;
                if (File.Exists(pathFileName))
                {
                    return pathFileName;
                }

                try
                {
                    //4.: CANSpec file may be located below DesktopFiles 
                    string[] foundFiles = Directory.GetFiles(appFolder + @"\..\..\..\DesktopFiles",
                        fileName, SearchOption.AllDirectories);
                    // The first match found anywhere below DesktopFiles wins.
                    if (foundFiles.Length > 0)
                    {
                        return foundFiles[0];
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Checks for fallback CAN specification.
        /// </summary>
        /// <returns>System.String.</returns>
        private string checkForFallbackCANSpec()
        {
            string defaultNORVOLINFile = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + FallbackCANSpecPath;
            if (File.Exists(defaultNORVOLINFile))
            {
                return defaultNORVOLINFile;
            }
            // An empty string means no fallback. The caller tests for it with IsNullOrWhiteSpace.
            return string.Empty;
        }

        /// <summary>
        /// Reads the NORVOLIN file.
        /// </summary>
        /// <param name="fileNames">The file names.</param>
        /// <param name="Buffers">The buffers.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool readNORVOLINFile(List<string> fileNames, List<byte[]> Buffers)
        {
            try
            {
                //declare variables
                int numFiles = fileNames == null ? 0 : fileNames.Count;
                // Needs one buffer per file name. An empty or mismatched list fails.
                if (numFiles == 0 || numFiles != (Buffers == null ? 0 : Buffers.Count))
                    return false;

                // Exact version matching is required in measurement and calibration programs.
                bool validateVersion = Program.ProgramType == Program.ProgramTypes.Measurement || settings.isCalibrationApp;

                NORVOLINFile BaseNORVOLINFile = getCANSpecDefinition(fileNames[0], Buffers[0], validateVersion);
                if (BaseNORVOLINFile == null)
                    return false;

                // Further files are merged into the first, and one failed merge fails the whole
                // load.
                for (int i = 1; i < numFiles; ++i)
                {
                    if (!BaseNORVOLINFile.Merge(getCANSpecDefinition(fileNames[i], Buffers[i], validateVersion)))
                        return false;
                }

                engageCANSpecDefinitions(BaseNORVOLINFile);

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Gets the CAN specification definition.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="Buffer">The buffer.</param>
        /// <returns>NORVOLINFile.</returns>
        private NORVOLINFile getCANSpecDefinition(string fileName, byte[] Buffer, bool useExactVersionOnly)
        {
            // The first four bytes are read as a little-endian version number. Versions below 2000
            // are rejected. A buffer shorter than four bytes throws, and readNORVOLINFile catches that
            // and returns false.
            CANSpecVersion = BitConverter.ToInt32(Buffer, 0);
            LogFileManager.Log(Resources.ResourceManager, "fmt_LoadedCAN", CANSpecVersion, fileName);

            if (CANSpecVersion < 2000)
            {//can spec definiton too old
                ErrorManager.Instance.HandleError(string.Format(Resources.error_VersionOfCSDToOld, CANSpecVersion), SwitchLevel.Warning);
                return null;
            }
            return NORVOLINFile.Create(Buffer, useExactVersionOnly);
        }

        /// <summary>
        /// Engages the CAN specification definitions.
        /// </summary>
        /// <param name="norvolinFile">The NORVOLIN file.</param>
        private void engageCANSpecDefinitions(NORVOLINFile norvolinFile)
        {

            Interfaces = norvolinFile.Interfaces;
            FeatureSets = norvolinFile.FeatureSets;
            readMessageDefinitionList = norvolinFile.getReadMessageDefinitionList();
            readSensorDefinitionList = norvolinFile.getReadSensorDefinitionList();
            BufferedNORVOLINFile = norvolinFile;
        }

        /// <summary>
        /// Occurs when [do manipulate generic sensor settings].
        /// </summary>
        public event EventHandler DoManipulateGenericSensorSettings;
        /// <summary>
        /// Occurs when [do manipulate frame triggering sensors].
        /// </summary>
        public event EventHandler DoManipulateFrameTriggeringSensors;
        /// <summary>
        /// Handles the generic sensors.
        /// </summary>
        /// <param name="doManipulateGenericSensors">if set to <c>true</c> [do manipulate generic sensors].</param>
        /// <param name="deviceMapping">The device mapping.</param>
        private void HandleGenericSensors(bool doManipulateGenericSensors, out ICANSpecDeviceMapping deviceMapping)
        {
            List<string> sensorNames = new List<string>();
            // Publishes the new spec's sensor names to the generic settings before any mapping
            // runs.
            foreach (Sensor sensor in interpretedDataInProcess.SensorList)
            {
                sensorNames.Add(sensor.SensorName);
            }
            HelperMethods.Instance.SetSensorNames(this.settings.GenericSensorSettingsList, sensorNames);

            deviceMapping = null;

            if (!settings.EnableGenericSensorSettingsList)
                return;

            // Device mapping needs a spec version above 2005 and a mapping provider. Otherwise the
            // event handlers may rewrite the settings.
            if (this.CANSpecVersion > 2005 && this.GetDeviceMapping != null)
            {
                deviceMapping = this.GetDeviceMapping();

                Dictionary<InterpretationTypes, CANSpecCopyModes> copyModeOverrides = (this.GetCopyModesOverrides != null) ? this.GetCopyModesOverrides() : null;

                if (doManipulateGenericSensors)
                {
                    GenericSensorManager.CreateGenericSensorSettingsFromMapping(deviceMapping, settings.GenericSensorSettingsList, this.readSensorDefinitionList, this.Interfaces, this.FeatureSets, copyModeOverrides);
                }
                else
                {
                    // Keeps a copy of the current settings and merges it back, so existing entries
                    // survive when not manipulating.
                    List<GenericSensorSettings> dontManipulateSensorSettings = new List<GenericSensorSettings>(settings.GenericSensorSettingsList);

                    if (doManipulateGenericSensors)
                        GenericSensorManager.CreateGenericSensorSettingsFromMapping(deviceMapping, settings.GenericSensorSettingsList, this.readSensorDefinitionList, this.Interfaces, this.FeatureSets, copyModeOverrides);

                    GenericSensorManager.MergeGSS(settings.GenericSensorSettingsList, dontManipulateSensorSettings);
                }
            }
            else if (DoManipulateGenericSensorSettings != null)
            {
                if (doManipulateGenericSensors)
                {
                    DoManipulateGenericSensorSettings(this, EventArgs.Empty);
                }
                else
                {
                    List<GenericSensorSettings> dontManipulateSensorSettings = new List<GenericSensorSettings>(settings.GenericSensorSettingsList);

                    DoManipulateGenericSensorSettings(this, EventArgs.Empty);

                    GenericSensorManager.MergeGSS(settings.GenericSensorSettingsList, dontManipulateSensorSettings);
                }
            }

            // If the generic settings changed the definitions, lists and masks are cleared so that
            // LoadCSDFile rebuilds them.
            if (GenericSensorManager.ReadMessageDefinition(ref this.readSensorDefinitionList, ref this.readMessageDefinitionList, settings.GenericSensorSettingsList))
            {
                this.interpretedDataInProcess.ChannelList.Clear();
                this.interpretedDataInProcess.SensorList.Clear();
                this.canInterpretationAll = null;
            }
        }

        /// <summary>
        /// Initializes the signal value.
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <param name="type">The type.</param>
        private void InitSignalValue(Signal signal, DataType type)
        {
            signal.Value = Signal.initValue(type);
        }

        /// <summary>
        /// Creates the interpreation mask.
        /// </summary>
        /// <param name="readMessageDefinitionList">The read message definition list.</param>
        /// <param name="readSensorDefinitionList">The read sensor definition list.</param>
        private void CreateInterpreationMask(List<ReadMessageDefinition> readMessageDefinitionList, List<ReadSensorDefinition> readSensorDefinitionList)
        {
            int id = 0;

            foreach (ReadSensorDefinition readSensorDefinition in readSensorDefinitionList)
            {
                // Masks are grouped per bus. Each sensor gets a Sensor object inserted at index
                // SensorNr, so definitions must be ordered by SensorNo without gaps.
                CANInterpretationMask canInterpretationMask = GetOrCreateCANInterpretationMask(readSensorDefinition.BusNo);

                Sensor sensor = new Sensor();
                sensor.SensorName = readSensorDefinition.SensorName;
                sensor.SensorAliasName = readSensorDefinition.SensorAliasName;
                sensor.SensorNr = (uint)readSensorDefinition.SensorNo;
                sensor.Position.XPosOffset = readSensorDefinition.XPosOffset;
                sensor.Position.YPosOffset = readSensorDefinition.YPosOffset;
                sensor.Position.ZPosOffset = readSensorDefinition.ZPosOffset;
                sensor.Position.XOrientOffset = readSensorDefinition.XOrientOffset;
                sensor.Position.XZOrientOffset = readSensorDefinition.XZOrientOffset;
                sensor.Position.YZOrientOffset = readSensorDefinition.YZOrientOffset;
                sensor.InterpretationType = readSensorDefinition.HardCoded;
                sensor.UsageType = readSensorDefinition.UsageType;
                sensor.InterfaceID = readSensorDefinition.InterfaceID;
                sensor.ControlSignals = new List<Signal>();
                sensor.TargetSignals = new List<List<Signal>>();
                sensor.BusNr = readSensorDefinition.BusNo;
                sensor.TriggerMode = readSensorDefinition.TriggerMode;

                interpretedDataInProcess.SensorList.Insert((int)sensor.SensorNr, sensor);

                for (int i = 0; i < readSensorDefinition.FlowControlList.Count; ++i)
                {

                    foreach (MessageFlowElement flowElement in readSensorDefinition.FlowControlList[i])
                    {
                        foreach (ReadMessageDefinition readMessageDefinition in readMessageDefinitionList)
                        {
                            if (flowElement.MessageName == readMessageDefinition.MessageName)
                            {
                                //create a new message mask
                                MessageInterpretationMask messageMask = new MessageInterpretationMask();
                                messageMask.MessageName = readMessageDefinition.MessageName;
                                messageMask.MessageAliasName = readMessageDefinition.MessageAliasName;
                                messageMask.PossibleIDs = readMessageDefinition.PossibleIDs;
                                messageMask.MessageType = (ObjectType)readMessageDefinition.ObjectType;
                                messageMask.ListNbItems = readMessageDefinition.ListNbItems;
                                messageMask.ListDataOffset = readMessageDefinition.ListDataOffset;
                                messageMask.ListDataShift = readMessageDefinition.ListDataShift;
                                messageMask.PortID = readMessageDefinition.PortID;
                                messageMask.PortIdx = readMessageDefinition.PortIdx;
                                //conversion of the DataFormat value to the message format type
                                messageMask.MessageFormat = (DataFormat)readMessageDefinition.DataFormat;
                                messageMask.SensorNr = sensor.SensorNr;
                                // IDs are unique across all masks of one load and key the cached
                                // signal tables in getSignals.
                                messageMask.ID = id++;
                                messageMask.Signals = new List<ISignalInterpretation>(readMessageDefinition.SignalList.Count);
                                messageMask.ModsigSignals = new List<ISignalInterpretation>();
                                messageMask.AllowBuffering = readSensorDefinition.AllowBuffering;

                                //create signal masks
                                foreach (ReadSignalDefinition readSignalDefinition in readMessageDefinition.SignalList)
                                {
                                    //calculate amount of needed signals (1 or n according to list-mode)
                                    foreach (ISignalInterpretation signalMask in CreateSignalMasks(readSignalDefinition, messageMask))
                                    {
                                        messageMask.Signals.Add(signalMask);

                                        if (signalMask.DataType == DataType.SP_MODE)
                                        {
                                            messageMask.ModsigSignals.Add(signalMask);
                                            // After a mode signal, no further masks of this signal
                                            // definition are added.
                                            break;
                                        }

                                        Signal signal = new Signal(signalMask);

                                        switch (messageMask.MessageType)
                                        {
                                            //If the actual msg is recognized as a CHANNEL frame...
                                            case ObjectType.CHANNEL:
                                                //add the signal and its value to appropriate channellist
                                                interpretedDataInProcess.ChannelList.Add(signal);
                                                break;

                                            //If the actual msg is recognized as a Sensor (e.g. UFCP / VROD)...
                                            case ObjectType.CONTROL:

                                                interpretedDataInProcess.SensorList[(int)sensor.SensorNr].ControlSignals.Add(signal);

                                                break;

                                            //If the actual msg is recognized as a TargetFrame...
                                            case ObjectType.TARGET:

                                                #region Create a target dummy

                                                bool attached = false;

                                                // Target signals of the same name are kept once per
                                                // sensor as the template for new targets.
                                                foreach (Signal targetSignal in interpretedDataInProcess.SensorList[(int)sensor.SensorNr].TargetSignalDummy)
                                                {
                                                    if (targetSignal.Name == signal.Name)
                                                    {
                                                        attached = true;
                                                        break;
                                                    }
                                                }

                                                if (!attached)
                                                {
                                                    interpretedDataInProcess.SensorList[(int)sensor.SensorNr].TargetSignalDummy.Add(signal);
                                                }
                                                #endregion
                                                break;

                                            //everything else
                                            default:
                                                // Message types other than channel, sensor or target
                                                // abort mask creation, and with it the load.
                                                throw new Exception(Resources.error_UnknownMessageType);
                                        }

                                    }

                                }

                                // One mask can be listed under several frame IDs, and several
                                // masks can share one ID.
                                foreach (uint frameId in messageMask.PossibleIDs)
                                {
                                    if (!canInterpretationMask.MessageMasks.ContainsKey(frameId))
                                    {
                                        canInterpretationMask.MessageMasks.Add(frameId, new List<MessageInterpretationMask>());
                                    }
                                    canInterpretationMask.MessageMasks[frameId].Add(messageMask);
                                }

                                //link message masks
                                if ((i == 0) || readMessageDefinition.UseAsTrigger)
                                {
                                    readSensorDefinition.HeaderMessageMask = messageMask;
                                }

                                if (messageMask.MessageType == ObjectType.CONTROL)
                                {
                                    readSensorDefinition.LastHeaderMessageMask = messageMask;
                                }

                            }

                        }

                    }

                }

                // Only the last sensor-type message of a definition is flagged as the closing
                // header message.
                if (readSensorDefinition.LastHeaderMessageMask != null)
                {
                    readSensorDefinition.LastHeaderMessageMask.LastSensorHeaderMessage = true;
                }

            }

            foreach (CANInterpretationMask canInterpretationMask in canInterpretationAll.Values)
            {
                foreach (List<MessageInterpretationMask> messageMaskList in canInterpretationMask.MessageMasks.Values)
                {
                    foreach (MessageInterpretationMask messageMask in messageMaskList)
                    {
                        // Sets each mask's header reference after all sensors are built, looked up
                        // by the mask's SensorNr.
                        if (messageMask.HeaderMaskOfSensor == null)
                        {
                            messageMask.HeaderMaskOfSensor = readSensorDefinitionList[(int)messageMask.SensorNr].HeaderMessageMask;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the signal masks.
        /// </summary>
        /// <param name="signalDefinition">The signal definition.</param>
        /// <param name="messageMask">The message mask.</param>
        /// <returns>List&lt;ISignalInterpretation&gt;.</returns>
        private List<ISignalInterpretation> CreateSignalMasks(ReadSignalDefinition signalDefinition, MessageInterpretationMask messageMask)
        {
            List<ISignalInterpretation> signalMaskList = new List<ISignalInterpretation>();

            // ListNbItems of 0 or less still yields one mask.
            short listNbItems = Math.Max((short)1, messageMask.ListNbItems);

            for (int i = 0; i < listNbItems; ++i)
            {
                ISignalInterpretation signalMask = SignalInterpretationMaskBase.Create(signalDefinition, messageMask.MessageFormat);
                signalMaskList.Add(signalMask);

                switch (signalMask.ListCounterUsage)
                {
                    case ListCounterUsageType.UseForBitPositionName:
                    case ListCounterUsageType.UseForBytePositionName:
                        {
                            signalMask.Name += string.Format("_{0}", i);
                            signalMask.AliasName += string.Format("_{0}", i);
                            signalMask.ForListItemCounterOnly = i;
                            break;
                        }

                    default:
                        {
                            // Non-list signals stop the loop after the first mask. Setting i to
                            // short.MaxValue ends the loop without a break, because the break
                            // inside the switch only leaves the switch. List signals get one mask
                            // per item, named with a "_0", "_1", ... suffix and bound to that item
                            // through ForListItemCounterOnly.
                            i = short.MaxValue;
                            break;
                        }
                }
            }

            return signalMaskList;
        }

        /// <summary>
        /// Gets the or create CAN interpretation mask.
        /// </summary>
        /// <param name="busNr">The bus nr.</param>
        /// <returns>CANInterpretationMask.</returns>
        private CANInterpretationMask GetOrCreateCANInterpretationMask(int busNr)
        {
            if (!canInterpretationAll.ContainsKey(busNr))
            {
                canInterpretationAll[busNr] = new CANInterpretationMask()
                {
                    CanNr = busNr,
                    MessageMasks = new Dictionary<uint, List<MessageInterpretationMask>>(),
                };
            }
            return canInterpretationAll[busNr];
        }

        /// <summary>
        /// The last channel frame signals
        /// </summary>
        internal List<Signal> LastChannelFrameSignals { get { return lastChannelFrameSignals; } set { lastChannelFrameSignals = value; } }

        /// <summary>
        /// Resets the interpreter.
        /// </summary>
        public void ResetInterpreter()
        {
            lock (interpretationLock)
            {
                // Target counters and in-process data are reset under the lock, so interpretation
                // never sees a half-reset state.
                this.ResetNofAddedTargetList(this.interpretedDataInProcess.SensorList.Count);
                this.ResetNofLostTargetList();
                this.interpretedDataInProcess.Reset();
                InterpretedData?.Reset();
                CompleteSensorList?.Reset();
            }
        }

        /// <summary>
        /// Interprets a new data item.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="caliMessage">The interpreted can message.</param>
        /// <returns><c>true</c> if new interpreted data was triggered, <c>false</c> otherwise.</returns>
        internal bool InterpreteNewData(SFDataItem dataItem, ref InterpretedCANMessage caliMessage, bool calibrationModeOn, ref bool newCompleteSensor, ref bool newChannelFrame, ref List<int> triggeredSensorIDs)
        {
            bool needInterpretedData = false;
            try
            {
                lock (interpretationLock)
                {
                    triggeredSensorIDs.Clear();

                    if (canInterpretationAll == null)
                        return false;

                    // CAN items are only interpreted when ReadReturnValue is 1.
                    if (dataItem is CANData
                        && dataItem.ReadReturnValue != 1)
                        return false;

                    this.interpretedDataInProcess.NewCANSpecLoaded = false;

                    List<MessageInterpretationMask> messageMaskList = getMessageInterpretationMask(dataItem);
                    if (messageMaskList == null || messageMaskList.Count == 0)
                    {
                        return false;
                    }

                    foreach (var messageMask in messageMaskList)
                    {
                        try
                        {
                            //Handle special CAN messages (currently only CAN-FD messages with variable dataformat that can be transmitted as either motorola or intel format)
                            if (messageMask.MessageFormat == DataFormat.VOLATILE)
                            {
                                //The bodyByteOrder of the corresponding sensor determines the dataformat to use for interpretation
                                uint bodyByteOrder = 0;
                                try
                                {
                                    //Order of checks: If "PortBodyByteOrder" does not exist, then "BodyByteOrder" is used, otherwise "0" is used (internal CAN format default)
                                    object bodyByteOrderObject = this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr].GetValue("PortBodyByteOrder", "BodyByteOrder");
                                    if (bodyByteOrderObject != null)
                                        bodyByteOrder = Convert.ToUInt32(bodyByteOrderObject);
                                }
                                catch
                                { }
                                messageMask.VolatileFormat = ((short)bodyByteOrder == 1) ? DataFormat.MOTOROLA : DataFormat.INTEL;

                                //If signal data needs to be shifted search for start bytes first without shifting
                                if (messageMask.ListDataOffset == 0 && !messageMask.VerifyModeSignal(dataItem.Data, messageMask.VolatileFormat))
                                {
                                    //continue with the next message
                                    continue;
                                }
                            }

                            //Targets Toggling feature: Set the trigger at the beginning of each telegram (i.e. ListItemCounter == 0)
                            bool newFrameTriggered = false;
                            var triggerMode = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr].TriggerMode;

                            bool newInterpretedData = false;
                            caliMessage = InterpretedCANMessage.CreateNewMessage(dataItem);

                            //if the relevant bytes of a can telegram is not at the beginning then it needs to be shifted
                            int nbMessageAdaptations = Math.Max((int)messageMask.ListNbItems, 1);
                            // No shifting is needed when there is no offset and either a single
                            // item or a shift of 0.
                            bool dontShiftSignalData = (messageMask.ListDataOffset == 0) && (nbMessageAdaptations == 1 || messageMask.ListDataShift == 0);
                            int lengthOfShiftedData = dataItem.Data.Length;
                            byte[] workdata = dataItem.Data;
                            if (!dontShiftSignalData)
                            {
                                if (!shiftData(messageMask, ref lengthOfShiftedData, dataItem.Data, ref workdata))
                                {
                                    //continue with the next message
                                    continue;
                                }
                            }
                            // ListItemCounter on the shared mask is used as the loop index and is
                            // reset in the finally block below, so other frames see 0.
                            messageMask.ListItemCounter = 0;

                            while (messageMask.ListItemCounter < nbMessageAdaptations)
                            {
                                bool shiftDataAgain = false;
                                try
                                {
                                    // A list item whose mode signal is out of range is skipped.
                                    // Its data is not shifted on, so the next item is checked
                                    // against the same bytes.
                                    if (!messageMask.VerifyModeSignal(workdata, messageMask.VolatileFormat))
                                    {
                                        //Signal in the beginning of the telegram which contains the mode signal value is not correct (not in the given range)
                                        //-> continue with the next list item
                                        messageMask.ListItemCounter = messageMask.ListItemCounter + 1;
                                        continue;
                                    }

                                    List<Signal> signalList = getSignals(messageMask, workdata, dataItem, out caliMessage.SignalList, ref caliMessage.Modifier);
                                    // -2 marks that no trigger message matched.
                                    int triggeredSensorID = -2;                         // Undefined

                                    //check for new data trigger message (Header)
                                    if (messageMask.ListItemCounter == 0)
                                    {
                                        //trigger by specific trigger messages
                                        if (triggerMode == ChannelTriggerMode.Legacy)
                                        {
                                            //check trigger messages
                                            foreach (MessageInterpretationMask newFrameTriggerMessage in newFrameTriggerMessages)
                                            {
                                                newInterpretedData = this.checkForTriggerMessage(messageMask, newFrameTriggerMessage, caliMessage.SignalList, dataItem, ref triggeredSensorID);

                                                if (newInterpretedData)
                                                {
                                                    //trigger new InterpretedCANData Update
                                                    handleNewFrame(dataItem, triggeredSensorIDs, messageMask, triggeredSensorID);
                                                    break;
                                                }
                                            }

                                            //check frame header
                                            int triggeredSensorIDPlaceholder = 0; // Unused with legacy mode
                                            // The sensor's own header completes the previous
                                            // channel only if its control signals were received.
                                            if (this.checkForTriggerMessage(messageMask, messageMask.HeaderMaskOfSensor, caliMessage.SignalList, dataItem, ref triggeredSensorIDPlaceholder)
                                                && this.checkForReceivedSignals(dataItem, messageMask, signalList))
                                            {
                                                this.checkTargetListForCompletness(this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr], dataItem.FileTime);
                                                newFrameTriggered = handleCompleteChannel(dataItem, triggeredSensorIDs,
                                                                                          messageMask, signalList, false);
                                            }

                                            foreach (Sensor completeSensor in this.CompleteSensorList.SensorList)
                                            {
                                                completeSensor.UpdateLiveState((int)messageMask.SensorNr, this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr]);
                                            }
                                        }
                                    }

                                    updateSignalLists(messageMask, signalList, triggeredSensorID, ref newChannelFrame, dataItem.HostTime, dataItem.HostTimeFreq);

                                    // Complete-sensor updates for CRC run only on list item 0.
                                    if (0 == messageMask.ListItemCounter)
                                    {
                                        CompleteSensorList.SensorList[(int)messageMask.SensorNr] = updateCompleteSensor(CompleteSensorList.SensorList[(int)messageMask.SensorNr], this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr], dataItem.Data, ref newFrameTriggered);
                                    }

                                    //Toggling mode check frame completeness
                                    if (triggerMode == ChannelTriggerMode.ChannelComplete)
                                    {
                                        this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr].IsFresh = false;

                                        // In toggling mode completeness is checked on every item,
                                        // and a configured trigger sensor also refreshes
                                        // InterpretedData.
                                        if (this.checkForCompletedChannel(messageMask, triggeredSensorID))
                                        {
                                            if (this.newFrameTriggerMessages.Contains(messageMask.HeaderMaskOfSensor))
                                            {
                                                newInterpretedData = true;
                                                //trigger new InterpretedCANData Update
                                                handleNewFrame(dataItem, triggeredSensorIDs, messageMask, (int)messageMask.SensorNr);
                                            }

                                            newFrameTriggered = handleCompleteChannel(dataItem, triggeredSensorIDs,
                                                                                      messageMask, signalList, true);
                                            CompleteSensorList.SensorList[(int)messageMask.SensorNr] = updateCompleteSensor(CompleteSensorList.SensorList[(int)messageMask.SensorNr], this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr], dataItem.Data, ref newFrameTriggered);
                                        }
                                    }

                                    int newTriggeredSensorID = 0;

                                    bool checkTriggertMessageID = (messageMask.MessageType == ObjectType.CONTROL) && (messageMask.ListItemCounter == 0) ?
                                        this.checkForTriggerMessage(messageMask, messageMask.HeaderMaskOfSensor,
                                            caliMessage.SignalList, dataItem, ref newTriggeredSensorID) : false;

                                    CompleteSensorList.SensorList[(int)messageMask.SensorNr].CheckTriggertMessageID = checkTriggertMessageID;

                                    // Channel frames export in-process data with the sensor's
                                    // complete copy. New frames export every complete sensor with
                                    // the channel list.
                                    if (newChannelFrame)
                                    {
                                        //The export of ChannelSignals and Sensor / Raw CAN Objects is done here after all signals of a CAN message are processed
                                        this.sendExtendedDataForExport(new object[] { this.interpretedDataInProcess, this.CompleteSensorList.SensorList[(int)messageMask.SensorNr] });
                                    }
                                    else if (newInterpretedData)
                                    {
                                        //Export of the Sensor / Raw CAN Objects must be done directly after a new frame arrived
                                        foreach (Sensor sensor in this.CompleteSensorList.SensorList)
                                        {
                                            this.sendExtendedDataForExport(new object[] { sensor, this.interpretedDataInProcess.ChannelList });
                                        }
                                    }
                                }
                                catch
                                {
                                    //Nothing to do, not at least one signal of this message is in Sensor definition -> message is not relevant for interpretation
                                    //Continue with shifting process to check if data needs to be interpreted at a later (next) byte position
                                }
                                finally
                                {
                                    //handle TriggerMode for export
                                    needInterpretedData |= newInterpretedData;

                                    //shift data if needed
                                    shiftDataAgain = (!dontShiftSignalData) && (0 < messageMask.ListDataShift) && (!shiftWorkData(messageMask, ref lengthOfShiftedData, ref workdata));
                                }

                                //break loop if data cannot be shifted
                                if (shiftDataAgain)
                                {
                                    break;
                                }
                                else
                                {
                                    messageMask.ListItemCounter = messageMask.ListItemCounter + 1;
                                }
                            }  //WHILE
                            newCompleteSensor |= newFrameTriggered;      //On any target list we want always the complete control signals 

                        }              //TRY
                        catch { }
                        finally
                        {
                            messageMask.ListItemCounter = 0;
                            // Variable-format masks are reset to Intel as the default for the next
                            // frame.
                            messageMask.VolatileFormat = DataFormat.INTEL;  //Always sets default for fixed-size messages
                        }
                    }       //FOREACH (MessageInterpretationMask messageMask in messageMaskList)
                }       //LOCK
            }       //TRY
            catch (Exception ex)
            {
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
                return false;
            }
            return needInterpretedData;
        }

        /// <summary>
        /// Handles the new frame.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="triggeredSensorIDs">The triggered sensor I ds.</param>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="triggeredSensorID">The triggered sensor ID.</param>
        private void handleNewFrame(SFDataItem dataItem, List<int> triggeredSensorIDs, MessageInterpretationMask messageMask, int triggeredSensorID)
        {
            this.InterpretedData = this.interpretedDataInProcess.OptimizedClone(InterpretedData);
            // A sensor still flagged IsFresh only has IsFresh cleared on this frame and is not
            // reported as triggered. It triggers on the next frame.
            if (InterpretedData.SensorList[triggeredSensorID].IsFresh)
            {
                this.interpretedDataInProcess.SensorList[triggeredSensorID].IsFresh = false;  //Don't trigger until a complete set of fresh control signals is here
            }
            else
            {
                InterpretedData.TriggeredSensorID = triggeredSensorID;
                //Do not trigger twice with same sensorID
                if (!triggeredSensorIDs.Contains(triggeredSensorID))

                    triggeredSensorIDs.Add(triggeredSensorID);

                InterpretedData.TriggerdCANFrame = dataItem;
            }
            // Target bookkeeping is reset for the triggered sensor after InterpretedData has been
            // cloned, so the clone still holds the finished target list.
            this.updateAddedTargets(this.interpretedDataInProcess.SensorList, messageMask, triggeredSensorID, dataItem);
        }

        /// <summary>
        /// Handles the complete channel.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <param name="triggeredSensorIDs">The triggered sensor I ds.</param>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="signals">The signals.</param>
        /// <param name="forceCompletion">if set to <c>true</c> [force completion].</param>
        /// <returns>System.Boolean.</returns>
        private bool handleCompleteChannel(SFDataItem dataItem, List<int> triggeredSensorIDs, MessageInterpretationMask messageMask, List<Signal> signals, bool forceCompletion)
        {
            bool retVal = true;

            Sensor completedSensor = CompleteSensorList.SensorList[(int)messageMask.SensorNr];

            Sensor clonableSensor = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr];
            // Without forceCompletion, the sensor is only copied if checkForReceivedSignals
            // accepts this message.
            if (!this.checkForReceivedSignals(dataItem, messageMask, signals) && !forceCompletion)
                return false;

            //Improve performance with optimized clone of sensor information
            clonableSensor.OptimizedClone(ref completedSensor);
            CompleteSensorList.SensorList[(int)messageMask.SensorNr] = completedSensor;

            CompleteSensorList.TriggeredSensorID = (int)messageMask.SensorNr;
            //Do not trigger twice with same sensorID (handleNewFrame may have added it for this message already)
            if (!triggeredSensorIDs.Contains((int)messageMask.SensorNr))
                triggeredSensorIDs.Add((int)messageMask.SensorNr);
            CompleteSensorList.TriggerdCANFrame = dataItem;

            foreach (Signal signal in interpretedDataInProcess.SensorList[(int)messageMask.SensorNr].ControlSignals)
            {
                signal.WasSet = false;
            }

            clonableSensor.TargetSignals.Clear();
            clonableSensor.TargetSignalHostTime.Clear();

            this.nofAddedTargetsInFrame[(int)messageMask.SensorNr] = 0;

            //Reset the expected target amount
            this.interpretedDataInProcess.SensorList[(int)messageMask.SensorNr].NrOfExpectedTargets = 0;
            return retVal;
        }

        /// <summary>
        /// Updates the new complete sensor.
        /// </summary>
        /// <param name="completeSensor">The complete sensor.</param>
        /// <param name="inProcSensor">The in proc sensor.</param>
        /// <param name="data">The data.</param>
        /// <param name="newCompleteSensor">if set to <c>true</c> [new complete sensor].</param>
        /// <returns>Sensor.</returns>
        private Sensor updateCompleteSensor(Sensor completeSensor, Sensor inProcSensor, byte[] data, ref bool newCompleteSensor)
        {
            switch ((InterpretationTypes)(short)completeSensor.InterpretationType)
            {
                // Configuration sensors are replaced by a fresh clone each time. UAT sensors keep
                // their object and only update CRC state and target Result values.
                case InterpretationTypes.ConfigurationSensor:
                    return inProcSensor.Clone() as Sensor;
                
                case InterpretationTypes.UrmUat256Sensor:
                case InterpretationTypes.UrmUat256PlusSensor:
                case InterpretationTypes.UfcpUat256Sensor:
                case InterpretationTypes.UfcpUat256PlusSensor:
                    CRCForUATSensor(data, completeSensor, newCompleteSensor);
                    break;

                default:
                    break;
            }
            return completeSensor;
        }

        /// <summary>
        /// Updates the added targets.
        /// </summary>
        /// <param name="SensorList">The sensor list.</param>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="triggeredSensorID">The triggered sensor ID.</param>
        /// <param name="dataItem">The data item.</param>
        private void updateAddedTargets(List<Sensor> SensorList, MessageInterpretationMask messageMask, int triggeredSensorID, SFDataItem dataItem)
        {
            foreach (Sensor sensor in SensorList)
            {
                if (sensor.InterpretationType == (short)InterpretationTypes.FCPSensor)
                {
                    // Only keep the first 150 targets of the triggered sensor
                    while (sensor.TargetSignals.Count > 150 && sensor.SensorNr == triggeredSensorID)
                    {
                        sensor.TargetSignals.RemoveAt(150);
                    }
                    if (sensor.SensorNr == triggeredSensorID)
                    {
                        this.nofAddedTargetsInFrame[(int)sensor.SensorNr] = 0;
                    }
                }
                else if (sensor.InterpretationType == (short)InterpretationTypes.GenericCANMessageSensor && sensor.BusNr == dataItem.CAN - 1)
                {
                    this.nofAddedTargetsInFrame[(int)sensor.SensorNr] = 0;
                }
                else if (sensor.InterpretationType == (short)InterpretationTypes.VirtualRosetteSensor && sensor.SensorNr == triggeredSensorID)
                {
                    checkTargetListForCompletness(sensor, dataItem.FileTime);
                    sensor.NrOfExpectedTargets = 0;
                    this.nofAddedTargetsInFrame[(int)sensor.SensorNr] = 0;
                }
            }
        }

        /// <summary>
        /// Updates the signal lists.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="signalList">The signal list.</param>
        /// <param name="triggeredSensorID">The triggered sensor ID.</param>
        /// <param name="newChannelFrame">if set to <c>true</c> [new channel frame].</param>
        /// <param name="HostTime">The host time.</param>
        /// <param name="HostTimeFreq">The host time freq.</param>
        private void updateSignalLists(MessageInterpretationMask messageMask, List<Signal> signalList, int triggeredSensorID, ref bool newChannelFrame, long HostTime, long HostTimeFreq)
        {
            switch (messageMask.MessageType)
            {
                //update channel and target list
                case ObjectType.CHANNEL:
                    updateChannelList(signalList, HostTime, HostTimeFreq);
                    newChannelFrame = true;
                    lastChannelFrameSignals.Clear();
                    foreach (Signal signal in signalList)
                        lastChannelFrameSignals.Add(signal.Clone() as Signal);
                    break;

                //update target list
                case ObjectType.TARGET:
                    updateTargetList(messageMask, signalList, HostTime, HostTimeFreq);
                    break;

                //update sensor status list
                case ObjectType.CONTROL:
                    updateSensorList(messageMask, signalList, triggeredSensorID, HostTime, HostTimeFreq);
                    break;
                //nothing to do here
                case ObjectType.RESULT:
                default:
                    break;
            }
        }
        /// <summary>
        /// Updates the target list.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="signals">The signals.</param>
        /// <param name="HostTime">The host time.</param>
        /// <param name="HostTimeFreq">The host time freq.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool updateTargetList(MessageInterpretationMask messageMask, List<Signal> signals, long HostTime, long HostTimeFreq)
        {
            lock (interpretationLock)
            {
                Sensor sensor = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr];
                List<List<Signal>> sensorSignals = sensor.TargetSignals;

                // The lost-target counter starts at 0 the first time this sensor gets a target
                // message.
                if (!lostTargetsPerTargetList.ContainsKey((int)messageMask.SensorNr))
                    lostTargetsPerTargetList[(int)messageMask.SensorNr] = 0;

                int targetId;
                // Check whether the sensor is a 3rd generation SMART
                if ((sensor.InterpretationType == (int)InterpretationTypes.SMARTSensor3Sensor
                            || sensor.InterpretationType == (int)InterpretationTypes.SecureSMARTSensor3Sensor
                            || sensor.InterpretationType == (int)InterpretationTypes.SecureSMARTSensor3BSensor))
                {
                    if (!this.AdjustObjectNumberForSMv3(ref signals))
                        return false;
                }
                // Object number / Target ID (if sent)
                targetId = -1;
                foreach (Signal signal in signals)
                {
                    if (signal.IsObjectNumber)
                        targetId = Convert.ToInt32(signal.Value);

                    // Check target ID
                    if (targetId < 0)
                        continue;

                    int nofThisFrame;

                    // Transmission gaps are ignored: the whole message is added as one target
                    if (this.settings.IgnoreTransmissionGaps && !this.settings.DontIgnoreTransmissionGaps.Contains(sensor.SensorAliasName))
                    {
                        if (!sensor.addSignalsToTargetList(signals, targetId, HostTime, HostTimeFreq))
                            return false;

                        this.nofAddedTargetsInFrame[(int)messageMask.SensorNr]++;
                        return true;
                    }

                    // The whole message is stored as one target
                    if (sensor.InterpretationType == (int)InterpretationTypes.ObjectsToHandle)
                    {
                        sensorSignals.Add(new List<Signal>(signals));
                        return true;
                    }



                    // For NIROS, object numbers of 32 and above are remapped to list positions.
                    // The same ID as the last target extends that target. When all targets so far
                    // belong to this frame, the ID opens a new one.
                    if (sensor.InterpretationType == (int)InterpretationTypes.NIROSSensor && targetId >= 32)
                    {
                        if (sensorSignals.Count > 0)
                        {
                            //Get target id from past frame
                            int pastTarget = -1;
                            foreach (Signal signalPast in sensorSignals[sensorSignals.Count - 1])
                            {
                                if (signalPast.IsObjectNumber)
                                {
                                    pastTarget = Convert.ToInt32(signalPast.Value);
                                    break;
                                }
                            }

                            //If target id equals -> signalPast will overwrite current target
                            if (targetId == pastTarget)
                            {
                                targetId = sensorSignals.Count - 1;
                            }
                            // If expected number of targets equals current number of targets -> create new target
                            else if (this.nofAddedTargetsInFrame[(int)messageMask.SensorNr] == sensorSignals.Count)
                            {
                                targetId = sensorSignals.Count;
                            }
                        }
                        else
                        {
                            targetId = 0;
                        }
                    }
                    //Detect loss of target ID in target list
                    if (targetId < this.lostTargetsPerTargetList[(int)messageMask.SensorNr])
                    {
                        this.lostTargetsPerTargetList[(int)messageMask.SensorNr] = targetId;
                    }

                    // Normalize expected target ID according to lost targets
                    nofThisFrame = nofAddedTargetsInFrame[(int)messageMask.SensorNr] + lostTargetsPerTargetList[(int)messageMask.SensorNr];

                    // Store target in list..
                    if (nofThisFrame == targetId + 1)
                    {
                        // continue filling top entry (no new target entry)
                        if (!signal.IsObjectNumber)
                        {
                            // Don't overwrite object number, if any
                            bool repeatingTargetIDSignalAdded = false;
                            if (nofAddedTargetsInFrame[(int)messageMask.SensorNr] > 0)
                            {
                                foreach (Signal signalTarget in sensorSignals[nofAddedTargetsInFrame[(int)messageMask.SensorNr] - 1])
                                {
                                    if(signalTarget.Name == signal.Name)
                                    {
                                        signalTarget.Value = signal.Value;
                                        signalTarget.WasSet = true;
                                        repeatingTargetIDSignalAdded = true;
                                        break;
                                    }
                                }
                                //We need to check, this signal is there and only overwrite value
                                if (!repeatingTargetIDSignalAdded)
                                    sensorSignals[targetId].Add(signal);
                            }
                        }
                    }
                    // New target
                    else if (nofThisFrame <= targetId)
                    {
                        //only the object number starts a new target
                        if (!signal.IsObjectNumber)
                            continue;

                        // Targets in between were lost
                        if (nofThisFrame < targetId)
                        {
                            lostTargetsPerTargetList[(int)messageMask.SensorNr] += targetId - nofThisFrame;
                        }

                        if (!sensor.addSignalsToTargetList(signals, targetId, HostTime, HostTimeFreq))
                            return false;

                        this.nofAddedTargetsInFrame[(int)messageMask.SensorNr]++;

                        // A new target entry that skipped IDs keeps reading further signals of the
                        // message instead of returning.
                        if (nofThisFrame != targetId)
                            continue;

                        return true;
                    }
                    else if (sensor.InterpretationType == (int)InterpretationTypes.SMARTSensor2Sensor)
                    {
                        //merge extended signal list to previous one of the same object
                        if (!sensor.mergeSignalsToTargetList(signals, targetId, HostTime, HostTimeFreq))
                            return false;
                    }
                    else if (sensor.InterpretationType == (int)InterpretationTypes.SecureSMARTSensor3Sensor)
                    {
                        //merge extended signal list to previous one of the same object
                        if (!sensor.mergeSignalsToTargetList(signals, targetId, HostTime, HostTimeFreq))
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adjusts the object number for SM v3.
        /// </summary>
        /// <param name="signals">The signals.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool AdjustObjectNumberForSMv3(ref List<Signal> signals)
        {
            try
            {
                object targetZoneObj = null;
                object targetClassObj = null;
                int targetIDIndex = -1;

                // Write down the zone & class of the target and remember the target object number signal
                int i = 0;
                foreach (Signal current in signals)
                {
                    if (current.IsObjectNumber)
                    {
                        targetIDIndex = i;
                    }
                    else if (current.Name == "Class")
                    {
                        current.GetValue(out targetClassObj, "Class");
                    }
                    else if (current.Name == "Zone")
                    {
                        current.GetValue(out targetZoneObj, "Zone");
                    }
                    ++i;
                }

                if (targetZoneObj == null || targetClassObj == null || targetIDIndex < 0)
                    return false;

                // The direct (uint) unboxing throws unless Zone and Class are stored as uint. The
                // catch below then turns that into a false result, and the target is dropped.
                Tuple<uint, uint> zoneClassPair = new Tuple<uint, uint>((uint)targetZoneObj, (uint)targetClassObj);

                // Map target IDs to zone&class combinations
                if (!dictObjectNumbers.ContainsKey(zoneClassPair))
                {
                    // Gives each new zone/class pair the lowest object number not yet used, for
                    // example 0, 1, 2 in order of first appearance. The mapping is kept for the
                    // life of the instance, so the same pair always gets the same number. The
                    // search gives up once the candidate exceeds 256.
                    int possibleFreeID = 0;
                    while (dictObjectNumbers.ContainsValue((uint)possibleFreeID))
                    {
                        if (possibleFreeID > 256) return false; // no free object were found => error

                        ++possibleFreeID;
                    }

                    dictObjectNumbers.Add(zoneClassPair, (uint)possibleFreeID);
                }

                // Override Target Object number used
                signals[targetIDIndex].setValue(dictObjectNumbers[zoneClassPair]);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Updates the sensor list.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="signals">The signals.</param>
        /// <param name="triggeredSensorId">The triggered sensor identifier.</param>
        /// <param name="hostTime">The host time.</param>
        /// <param name="hostTimeFreq">The host time freq.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool updateSensorList(MessageInterpretationMask messageMask, List<Signal> signals, int triggeredSensorID, long HostTime, long HostTimeFreq)
        {
            Sensor inProcessSensor = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr];
            List<Signal> sensorSignals = inProcessSensor.ControlSignals;
            inProcessSensor.HostTime = HostTime;
            inProcessSensor.HostTimeFreq = HostTimeFreq;
            foreach (Signal signalToSet in signals)
            {
                for (int i = 0; i < sensorSignals.Count; ++i)
                {
                    //To reduce the CPU usage only the Signal name is checked and not the Signal alias name
                    bool isSetValue = sensorSignals[i].Name == signalToSet.Name;
                    if ((isSetValue))
                    {
                        // The number-of-objects signal also sets the expected target count that
                        // the completeness checks use.
                        if (SmartFrame.Basic.CANSpecUtils.CANSpecHelper.IsNumberOfObjects(signalToSet.Name) || SmartFrame.Basic.CANSpecUtils.CANSpecHelper.IsNumberOfObjectsAlias(signalToSet.AliasName))
                        {
                            //Remember this, if UpdateLiveState requests for it
                            inProcessSensor.NrOfExpectedTargets = Convert.ToInt32(signalToSet.Value);
                        }

                        sensorSignals[i].Value = signalToSet.Value;
                        sensorSignals[i].WasSet = true;
                        break;
                    }
                }
            }

            //InterpretedData has to be cloned for sensors with configuration signals only. Only when configuration signals are
            //transmitted, there will be visible change in perception data
            if (inProcessSensor.InterpretationType == (int)InterpretationTypes.ConfigurationSensor
                && triggeredSensorID == (int)messageMask.SensorNr)
            {
                this.InterpretedData.SensorList[(int)messageMask.SensorNr] = inProcessSensor.Clone() as Sensor;
            }

            return true;
        }

        /// <summary>
        /// Updates the channel list.
        /// </summary>
        /// <param name="signals">The signals.</param>
        /// <param name="HostTime">The host time.</param>
        /// <param name="HostTimeFreq">The host time freq.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool updateChannelList(List<Signal> signals, long HostTime, long HostTimeFreq)
        {
            interpretedDataInProcess.ChannelHostTime = HostTime;
            interpretedDataInProcess.ChannelHostTimeFreq = HostTimeFreq;
            foreach (Signal signalToSet in signals)
            {
                for (int i = 0; i < interpretedDataInProcess.ChannelList.Count; ++i)
                {
                    if ((interpretedDataInProcess.ChannelList[i].Name == signalToSet.Name))
                    {
                        interpretedDataInProcess.ChannelList[i].Value = signalToSet.Value;
                        interpretedDataInProcess.ChannelList[i].WasSet = true;
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks for received signals.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="signals">The signals.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool checkForReceivedSignals(SFDataItem dataItem, MessageInterpretationMask messageMask, List<Signal> signals)
        {
            Sensor sensor = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr];

            //Check whether at least one of the signals of the non-header message was sent
            if (messageMask != messageMask.HeaderMaskOfSensor)
                if (!sensor.ControlSignals.Where<Signal>(a => !signals.Contains(a)).Any(b => b.WasSet))
                    return false;

            //For the header message the sensor must hold the first received signal as set
            if (messageMask == messageMask.HeaderMaskOfSensor && signals.Any())
            {
                Signal first = signals.ElementAt(0);
                if (!(sensor.ControlSignals.FirstOrDefault(a => a.Name == first.Name)?.WasSet ?? false))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the target list for completness.
        /// </summary>
        /// <param name="sensor">The sensor.</param>
        /// <param name="ItemFileTimeVal">The file time of the item.</param>
        private void checkTargetListForCompletness(Sensor sensor, int ItemFileTimeVal)
        {
            //If there is no Beep mode or WriteToLogFile is disabled her we are done. No need to present any warning message for the rest
            if (settings.PlayBeep == InterpretationSettings.PlayBeepOptions.Off && settings.WriteToLogFile == false)
            {
                return;
            }

            {
                // Too few targets is reported first. Missing signals inside targets are only
                // checked when the count is complete.
                if (sensor.NrOfExpectedTargets > sensor.TargetSignals.Count)
                {
                    PlayBeep();

                    if (settings.WriteToLogFile == true)
                    {
                        
                        string TargetNrMissingStr = (sensor.NrOfExpectedTargets - sensor.TargetSignals.Count).ToString() + " target(s) missing ";
                        string FileTimeStr = string.Empty;
                        // -1 means the item has no file time, and it is then left out of the
                        // message.
                        if (ItemFileTimeVal != -1)
                            FileTimeStr = " FileTime: " + ItemFileTimeVal.ToString();

                        ErrorManager.Instance.HandleError("Incomplete TargetList (" + TargetNrMissingStr + "), Sensor " +
                                    sensor.SensorName + FileTimeStr, SwitchLevel.Info);
                    }

                }
                //Check also, within the targets are we missing at least one target
                else if (settings.CheckForIncompleteTargets == true)
                {
                    bool WasSetCheckIncompleteMessageOfTarget = false;
                    foreach (List<Signal> TargetSignal in sensor.TargetSignals)
                    {
                        foreach (Signal cSignal in TargetSignal)
                        {
                            if (cSignal.WasSet == false)
                            {
                                WasSetCheckIncompleteMessageOfTarget = true;
                                break;
                            }
                        }
                    }
                    //One signal of one of the targets was not set - Raise beep or record for sanity check only (based on settings if beeping is activated or not)
                    if (WasSetCheckIncompleteMessageOfTarget)
                    {
                        PlayBeep();

                        if (settings.WriteToLogFile == true)
                        {
                            string MessageNrMisDataLoss = "message(s) missing ";
                            string FileTimeStr = string.Empty;
                            if (ItemFileTimeVal != -1)
                                FileTimeStr = " FileTime: " + ItemFileTimeVal.ToString();

                            ErrorManager.Instance.HandleError("Incomplete TargetList (" + MessageNrMisDataLoss + "), Sensor " +
                                sensor.SensorName + FileTimeStr, SwitchLevel.Info);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Checks for trigger message.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="newFrameTriggerMessage">The new frame trigger message.</param>
        /// <param name="signalList">The signal list.</param>
        /// <param name="dataItem">The data item.</param>
        /// <param name="triggeredSensorID">The triggered sensor ID.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool checkForTriggerMessage(MessageInterpretationMask messageMask, MessageInterpretationMask newFrameTriggerMessage, List<Signal> signalList, SFDataItem dataItem, ref int triggeredSensorID)
        {
            //only check for the first list item as the head data should not reside on a list object item
            if (messageMask.ListItemCounter != 0)
            {
                return false;
            }

            bool retValue = false;


            //on mulitcam system it is necessary to only take frame trigger messages into account to which the current bus is connected
            if (interpretedDataInProcess.SensorList[(int)newFrameTriggerMessage.SensorNr].BusNr == dataItem.CAN)
            {
                if (newFrameTriggerMessage.PossibleIDs.Contains(dataItem.Ident)
                    || newFrameTriggerMessage.PossibleIDs.Contains((uint)(dataItem.Ident + 0x0800)))     // Mask extended heaeders if present
                {

                    // Trigger messages with mode signals must match by position. Both lists must
                    // have the same signal count, and every mode-signal value must equal the
                    // trigger's constant.
                    if (newFrameTriggerMessage.ModsigSignals.Any())
                    {

                        if (newFrameTriggerMessage.ModsigSignals.Count == messageMask.ModsigSignals.Count
                            && signalList.Count == newFrameTriggerMessage.Signals.Count)
                        {
                            int ModsigFound = 0;

                            for (int i = 0; i < signalList.Count; ++i)
                            {
                                if (signalList[i].DataType == DataType.SP_MODE
                                    && Convert.ToInt32(signalList[i].Value) == Convert.ToInt32(newFrameTriggerMessage.Signals[i].ConstantValue))
                                {
                                    ++ModsigFound;

                                    if (ModsigFound >= messageMask.ModsigSignals.Count)
                                    {
                                        retValue = true;
                                        triggeredSensorID = (int)newFrameTriggerMessage.SensorNr;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        triggeredSensorID = (int)newFrameTriggerMessage.SensorNr;
                        retValue = true;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Checks for completed channel.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="channelID">The channel ID.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool checkForCompletedChannel(MessageInterpretationMask messageMask, int channelID)
        {
            bool retValue = false;

            bool lastSensorMessage = messageMask.LastSensorHeaderMessage;

            Sensor sensor = interpretedDataInProcess.SensorList[(int)messageMask.SensorNr];

            // For the last header message of a sensor that expects no targets, the channel is
            // complete once every control signal is set.
            if (lastSensorMessage && sensor.NrOfExpectedTargets == 0)
                return !sensor.ControlSignals.Any(a => !a.WasSet);

            // Otherwise it is complete when at least the expected number of targets exists and the
            // last target and all control signals are fully set.
            if (sensor.NrOfExpectedTargets >= 0 && sensor.NrOfExpectedTargets <= sensor.TargetSignals.Count)
            {
                List<Signal> lastTarget = sensor.TargetSignals.LastOrDefault();
                if ((lastTarget != null))

                {
                    if (!lastTarget.Any(a => !a.WasSet) && (!sensor.ControlSignals.Any() || !sensor.ControlSignals.Any(a => !a.WasSet)))
                        return true;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Sends the extended data for export.
        /// </summary>
        /// <param name="dataToExport">The data to export.</param>
        private void sendExtendedDataForExport(params object[] dataToExport)
        {
            // Export goes out as a DataReceived command whose parameters are the given objects, in
            // this order.
            SFCommand command = new SFCommand(SFCommandSwitch.DataReceived);

            command.Parameters.AddRange(dataToExport);

            DataEventArgs e = new DataEventArgs(null);
            e.NewData = command;
            commandOutput.RaiseNewDataEvent(e);

        }

        /// <summary>
        /// Resets the nof lost target list.
        /// </summary>
        private void ResetNofLostTargetList()
        {
            lostTargetsPerTargetList.Clear();
        }

        /// <summary>
        /// Initializes the nof added target list.
        /// </summary>
        /// <param name="nofSensors">The nof sensors.</param>
        private void InitNofAddedTargetList(int nofSensors)
        {
            nofAddedTargetsInFrame.Clear();
            ResetNofAddedTargetList(nofSensors);
        }

        /// <summary>
        /// Resets the nof added target list.
        /// </summary>
        /// <param name="nofSensors">The nof sensors.</param>
        private void ResetNofAddedTargetList(int nofSensors)
        {
            // Keeps existing entries and zeroes them, then grows the list to nofSensors. The list
            // never shrinks here.
            for (int i = 0; i < nofAddedTargetsInFrame.Count; ++i)
            {
                nofAddedTargetsInFrame[i] = 0;
            }

            while (nofAddedTargetsInFrame.Count < nofSensors)
            {
                nofAddedTargetsInFrame.Add(0);
            }
        }

        /// <summary>
        /// Gets the can specification identifier mapping.
        /// </summary>
        /// <returns>ICANSpecIdentifierMapping.</returns>
        public ICANSpecMapping GetCANSpecIdentifierMapping()
        {
            if (this.Interfaces == null || this.readSensorDefinitionList == null)
                return null;

            Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> signalIdentifierMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping>();
            Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> txIdentifierMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping>();
            Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> rxIdentifierMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping>();

            foreach (ReadSensorDefinition readSensorDefinition in this.readSensorDefinitionList)
            {
                CANSpecInterfaceSubType subtype = (this.Interfaces.ContainsKey(readSensorDefinition.InterfaceID)) ? this.Interfaces[readSensorDefinition.InterfaceID].Subtype : CANSpecInterfaceSubType.ANY;
                int deviceID = readSensorDefinition.DeviceID;

                // Normalizes DeviceID before rebasing. -1 becomes 0, 53 becomes 1 (53 - 52), 49
                // becomes 1 (49 - 48), and values below 48 stay as they are.
                if (deviceID == -1)
                    deviceID = 0;                                   //default for left front radar
                else if (deviceID >= 52)
                    deviceID -= 52;
                else if (deviceID >= 48)
                    deviceID -= 48;

                foreach (List<uint> sensorIDRange in SplitIdentifierRanges(readSensorDefinition.PossibleIDs))
                {
                    if (sensorIDRange.Count == 0)
                        continue;

                    uint idOffset = readSensorDefinition.IDOffset;
                    // Rebases the first identifier of the range to device 0. Example: range start
                    // 0x210, deviceID 2, IDOffset 0x10 gives a starting identifier of 0x1F0.
                    uint startingIdentifier = sensorIDRange[0] - (uint)(deviceID * idOffset);
                    uint identifierLength = (uint)sensorIDRange.Count;
                    NORVOLINFileIdentifier identifier = new NORVOLINFileIdentifier(startingIdentifier, identifierLength, idOffset) { Name = readSensorDefinition.SensorName };

                    Dictionary<CANSpecInterfaceSubType, ICANSpecIdentifierMapping> identifierMapping = null;

                    // Identifier range repeats for each device id value
                    if (idOffset < identifierLength)
                    {
                        identifierMapping = txIdentifierMapping;
                    }
                    // Identifier range is fixed per device
                    else
                    {
                        // Explicitly matching CAN sensors (DeviceID = 48 ... 51) are mapped as Rx identifiers, all others as signal identifiers
                        if (readSensorDefinition.DeviceID >= 48 && readSensorDefinition.DeviceID <= 51)
                            identifierMapping = rxIdentifierMapping;
                        else
                            identifierMapping = signalIdentifierMapping;
                    }

                    if (identifierMapping != null)
                    {
                        if (!identifierMapping.ContainsKey(subtype))
                            identifierMapping.Add(subtype, new NORVOLINFileIdentifierMapping(subtype));

                        // The identifier is only added if Contains finds no equal one, so a
                        // repeated range from another sensor definition is not listed twice.
                        if (!identifierMapping[subtype].Identifier.Contains(identifier))
                            identifierMapping[subtype].Identifier.Add(identifier);
                    }
                }
            }

            Dictionary<CANSpecInterfaceSubType, ICANSpecInterface> interfaceMapping = new Dictionary<CANSpecInterfaceSubType, ICANSpecInterface>();

            foreach (ICANSpecInterface iface in this.Interfaces.Values)
            {
                if (!interfaceMapping.ContainsKey(iface.Subtype))
                    interfaceMapping.Add(iface.Subtype, iface);
            }

            Dictionary<uint, ISignalMask> serialMasks = this.BufferedNORVOLINFile.GetSerialBitmasks();
            Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>> identifierLookup = this.BufferedNORVOLINFile.GetIdentifierLookup();

            return new NORVOLINFileMapping(signalIdentifierMapping, txIdentifierMapping, rxIdentifierMapping, interfaceMapping, identifierLookup, serialMasks);
        }

        /// <summary>
        /// Creates the sensor ident list.
        /// </summary>
        /// <returns>Dictionary&lt;System.Int32, List&lt;System.UInt32&gt;&gt;.</returns>
        public Dictionary<int, List<uint>> CreateSensorIdentList()
        {
            Dictionary<int, List<uint>> sensorIDList = new Dictionary<int, List<uint>>();
            try
            {
                foreach (var readSensorDefinition in this.readSensorDefinitionList)
                {
                    sensorIDList.Add(readSensorDefinition.SensorNo, readSensorDefinition.PossibleIDs);
                }

            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex, SwitchLevel.Warning);
            }
            return sensorIDList;
        }

        /// <summary>
        /// Updates the frame trigger message.
        /// </summary>
        /// <param name="sensors">The sensors.</param>
        internal void UpdateFrameTriggerMessage(List<int> sensors)
        {
            this.newFrameTriggerMessages.Clear();

            foreach (int sensorID in sensors)
            {
                // Negative sensor IDs are ignored.
                if (sensorID >= 0)
                {
                    // An empty definition list ends processing. An out-of-range ID logs an error
                    // and keeps the triggers added so far.
                    if (this.readSensorDefinitionList == null || this.readSensorDefinitionList.Count == 0)
                        return;

                    if (sensorID >= this.readSensorDefinitionList.Count)
                    {
                        ErrorManager.Error(Resources.error_WrongTriggerSensorID);
                        return;
                    }

                    //add new frame trigger messages
                    this.newFrameTriggerMessages.Add(this.readSensorDefinitionList[sensorID].HeaderMessageMask);
                }
            }
        }

        /// <summary>
        /// Gets the can specification defined devices.
        /// </summary>
        /// <returns>IList&lt;Tuple&lt;System.Int32, System.Int32, System.Int32&gt;&gt;.</returns>
        internal IList<Tuple<int, int, int>> GetCANSpecDefinedDevices()
        {
            Dictionary<int, List<int>> busDeviceIDs = new Dictionary<int, List<int>>();
            List<Tuple<int, int>> busDeviceIDsWithoutAssignedSensorID = new List<Tuple<int, int>>();
            List<Tuple<int, int, int>> busSensorDeviceIDs = new List<Tuple<int, int, int>>();
            // Explicit generic sensor settings take precedence. Once any bus/sensor pair comes
            // from them, the CAN spec devices are not consulted.
            if (this.settings != null && this.settings.GenericSensorSettingsList != null)
            {
                foreach (GenericSensorSettings definition in this.settings.GenericSensorSettingsList)
                {
                    if (definition.BusAssignmentList != null && definition.LocalSensorIDs != null && 0 < definition.LocalSensorIDs.Count)
                    {
                        int sensorIdLookIndex = 0;
                        foreach (KeyValuePair<int, int> busAssignment in definition.BusAssignmentList)
                        {
                            //Statically assign the local sensor ID
                            int sensorID = definition.LocalSensorIDs.Count > sensorIdLookIndex ? definition.LocalSensorIDs[sensorIdLookIndex] : -1;
                            if (sensorID >= 0)
                            {
                                // Local IDs below 48 are offset by the definition's
                                // ReferenceSensorID. Higher IDs are used as they are.
                                if (sensorID < 48)
                                {
                                    //Sensor id should be shifted by its reference
                                    sensorID += definition.ReferenceSensorID;
                                }

                                if (!busDeviceIDs.ContainsKey(busAssignment.Value))
                                    busDeviceIDs[busAssignment.Value] = new List<int>();

                                if (!busDeviceIDs[busAssignment.Value].Contains(sensorID))
                                {
                                    busDeviceIDs[busAssignment.Value].Add(sensorID);
                                    busSensorDeviceIDs.Add(new Tuple<int, int, int>(busAssignment.Key, busAssignment.Value, sensorID));
                                }
                                //Increment local sensor ID usage
                                sensorIdLookIndex++;
                            }
                        }
                    }
                }
            }
            if (busSensorDeviceIDs.Count > 0)
                return busSensorDeviceIDs;

            if (this.readSensorDefinitionList == null)
                return null;

            foreach (ReadSensorDefinition sensorDefinition in this.readSensorDefinitionList)
            {
                //bus of current sensor
                int bus = sensorDefinition.BusNo;
                //device identifier of current sensor
                int deviceID = sensorDefinition.DeviceID;

                if (deviceID < 52)
                {
                    int sensorID = deviceID;
                    //A sensor name ending with "ID" plus a digit defines the sensor ID
                    if (!String.IsNullOrWhiteSpace(sensorDefinition.SensorName))
                    {
                        // A name whose second-to-last part ends in "ID" takes its last character
                        // as the sensor ID, for example "RadarID3" gives 3. Digits outside 0..7,
                        // and non-digits, fall back to the device ID.
                        if (sensorDefinition.SensorName.Substring(0, sensorDefinition.SensorName.Length - 1).ToUpper().EndsWith("ID"))
                        {
                            sensorID = sensorDefinition.SensorName.Substring(sensorDefinition.SensorName.Length - 1)[0] - '0';
                            if (sensorID < 0 || sensorID >= 8)
                            {
                                sensorID = deviceID;
                            }
                            // device number less than 0 means front-left
                            else if (deviceID < 0)
                            {
                                deviceID = 0;
                            }
                        }
                    }
                    if (!busDeviceIDs.ContainsKey(bus))
                        busDeviceIDs[bus] = new List<int>();

                    if (!busDeviceIDs[bus].Contains(deviceID))
                    {
                        busDeviceIDs[bus].Add(deviceID);

                        if (sensorID >= 0)
                            busSensorDeviceIDs.Add(new Tuple<int, int, int>(sensorID, bus, deviceID));
                        else
                            busDeviceIDsWithoutAssignedSensorID.Add(new Tuple<int, int>(bus, deviceID));
                    }
                }
                else
                {
                    busDeviceIDsWithoutAssignedSensorID.Add(new Tuple<int, int>(bus, deviceID));
                }
            }

            // The next free IDs continue after the last assigned one. Standard devices are below
            // 48, and devices from 48 to 51 form a separate range starting at 48.
            int nextStandardID = 0;
            int nextNonStandardID = 48;

            // Only the last entry of each range sets the counter, so the result depends on list
            // order, not on the maximum ID.
            foreach (Tuple<int, int, int> device in busSensorDeviceIDs)
            {
                if (device.Item1 < 48)
                    nextStandardID = device.Item1 + 1;
                else if (device.Item1 < 52)
                    nextNonStandardID = device.Item1 + 1;
            }

            // First pass gives devices below 52 that have no sensor ID the next free ID of their
            // range. Negative device IDs are treated as 0.
            foreach (Tuple<int, int> missingDevice in busDeviceIDsWithoutAssignedSensorID)
            {
                int deviceID = missingDevice.Item2;
                if (deviceID < 0)
                    deviceID = 0;

                if (deviceID >= 52)
                    continue;

                int bus = missingDevice.Item1;

                if (!busDeviceIDs.ContainsKey(bus))
                    busDeviceIDs[bus] = new List<int>();

                if (!busDeviceIDs[bus].Contains(deviceID))
                {
                    busDeviceIDs[bus].Add(deviceID);
                    if (deviceID < 48)
                    {
                        busSensorDeviceIDs.Add(new Tuple<int, int, int>(nextStandardID, bus, deviceID));
                        nextStandardID++;
                    }
                    else
                    {
                        busSensorDeviceIDs.Add(new Tuple<int, int, int>(nextNonStandardID, bus, deviceID));
                        nextNonStandardID++;
                    }
                }
            }

            // Second pass handles device IDs of 52 and above. Such a device reuses the sensor ID
            // of device (ID - 52) on the same bus and is skipped if that device is not listed.
            foreach (Tuple<int, int> missingDevice in busDeviceIDsWithoutAssignedSensorID)
            {
                int deviceID = missingDevice.Item2;

                if (deviceID < 52)
                    continue;

                int bus = missingDevice.Item1;

                if (!busDeviceIDs.ContainsKey(bus))
                    busDeviceIDs[bus] = new List<int>();

                if (!busDeviceIDs[bus].Contains(deviceID))
                {
                    busDeviceIDs[bus].Add(deviceID);

                    foreach (Tuple<int, int, int> device in busSensorDeviceIDs)
                    {
                        if (deviceID == device.Item3 + 52 && device.Item2 == bus)
                        {
                            busSensorDeviceIDs.Add(new Tuple<int, int, int>(device.Item1, bus, deviceID));
                            break;
                        }
                    }
                }
            }

            // Returns null rather than an empty list when nothing was found.
            if (busSensorDeviceIDs.Count <= 0)
                return null;

            return busSensorDeviceIDs;
        }

        /// <summary>
        /// Turns the interpreted can message back into raw can data.
        /// </summary>
        /// <param name="interpretedCANMessage">Interpreted CAN message</param>
        /// <param name="canData">The raw CAN data item</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        internal bool UnInterpreteData(InterpretedCANMessage interpretedCANMessage, out CANData canData)
        {
            canData = new CANData();
            bool bHasModInteger = false;
            object modifier = 0;
            if (interpretedCANMessage.SignalList == null)
                return false;
            //finds modifier index
            foreach (var signalInfo in interpretedCANMessage.SignalList)
            {
                // Reversing needs the modifier index. A message without "Modsig_u16_udt_index" is
                // refused.
                if (signalInfo.Name == "Modsig_u16_udt_index")
                {
                    modifier = signalInfo.Value;
                    bHasModInteger = true;
                    break;
                }
            }
            if (!bHasModInteger)
                return false;

            //loops can infertpretation mask
            bHasModInteger = false;
            foreach (var interpretationMask in this.canInterpretationAll.Values)
            {
                if (interpretationMask.CanNr == interpretedCANMessage.can && interpretationMask.MessageMasks.ContainsKey(interpretedCANMessage.Identifier))
                {
                    foreach (var messageMask in interpretationMask.MessageMasks[interpretedCANMessage.Identifier])
                    {
                        if (messageMask.PossibleIDs.Contains(interpretedCANMessage.Identifier) && messageMask.ModsigSignals.Any())
                        {
                            foreach (var signals in messageMask.Signals)
                            {
                                try
                                {
                                    if (signals.Name == "Modsig_u16_udt_index" && signals.IsConstant &&
                                        SignalTypeUtil.IsIntegerType(signals.DataType) &&
                                        Convert.ToInt32(signals.ConstantValue) == (int)modifier)
                                    {
                                        bHasModInteger = true;
                                        break;
                                    }
                                }
                                catch { }
                            }
                            //found the message
                            if (bHasModInteger)
                            {
                                int found = 0;
                                long res = 0, shiftedInt = 0;
                                float tmp = 0;
                                Signal signal = new Signal();
                                //collect raw data of UDT variables from interpreted can data
                                foreach (var signaldesc in interpretedCANMessage.SignalList)
                                {
                                    if (signaldesc != null)
                                    {
                                        //gets every MODSIG signals which has "Modsig_u16_udt_index" modifier
                                        foreach (var signalMask in messageMask.Signals)
                                        {
                                            signal.Name = signalMask.Name;
                                            signal.AliasName = signalMask.AliasName;
                                            signal.DataUnit = signalMask.DataUnit;
                                            if (signal.Name == signaldesc.Name)
                                            {
                                                //value masking
                                                if ((signaldesc.Value) is char)
                                                {
                                                    tmp = Convert.ToSingle(Convert.ToByte(signaldesc.Value));
                                                }
                                                else
                                                {
                                                    tmp = Convert.ToSingle(signaldesc.Value);
                                                }

                                                // Inverts the scaling applied on receive: subtract
                                                // the correction, divide by the resolution, add the
                                                // offset. The result is then shifted to its start
                                                // bit and summed. Example: value 12.5, resolution
                                                // 0.5, offset 0, start bit 16 gives 25 << 16.
                                                tmp -= signalMask.DataCorrection;
                                                tmp /= signalMask.Resolution;
                                                tmp += signalMask.Offset;

                                                shiftedInt = Convert.ToInt64(tmp);

                                                //datamasking with relative place
                                                shiftedInt <<= signalMask.StartBit;
                                                res = res + shiftedInt;
                                                bHasModInteger = true;
                                                found++;
                                                break;
                                            }

                                        }
                                    }

                                }

                                // Only succeeds if every interpreted signal matched a mask signal.
                                // The result is always an 8-byte little-endian frame.
                                if (interpretedCANMessage.SignalList.Count == found)
                                {
                                    canData.CAN = interpretationMask.CanNr;
                                    canData.Ident = interpretedCANMessage.Identifier;
                                    canData.DataLength = 8;
                                    canData.Data = BitConverter.GetBytes(res);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the message signal lists.
        /// </summary>
        private void ResetMessageSignalLists()
        {
            this.messageSignalLists = new Dictionary<int, List<Signal>>();
        }

        /// <summary>
        /// Gets the signals.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="data">The data.</param>
        /// <param name="item">The item.</param>
        /// <param name="caliSignals">The cali signals.</param>
        /// <param name="modifier">The modifier.</param>
        /// <returns>List&lt;Signal&gt;.</returns>
        private List<Signal> getSignals(MessageInterpretationMask messageMask, byte[] data, SFDataItem item, out List<Signal> caliSignals, ref int modifier)
        {
            List<Signal> signalTable;
            // A signal table is built once per message mask ID and reused. Each call returns
            // clones, so values from earlier frames are not overwritten.
            if (!this.messageSignalLists.ContainsKey(messageMask.ID))
            {
                signalTable = new List<Signal>(messageMask.Signals.Count);

                foreach (var signalMask in messageMask.Signals)
                {
                    Signal signal = new Signal();
                    signal.DataType = signalMask.DataType;
                    signal.Name = signalMask.Name;
                    signal.AliasName = signalMask.AliasName;
                    signal.DataUnit = signalMask.DataUnit;
                    signalTable.Add(signal);
                }
                try
                {
                    this.messageSignalLists[messageMask.ID] = signalTable;
                }
                //If it is not possible to save a signal list in the dictionary the dictionary will be reset.
                //With this reset it is more probably that new signal lists can be saved.
                catch
                {
                    // If storing fails, the whole cache is dropped and the table stored again.
                    this.ResetMessageSignalLists();
                    this.messageSignalLists[messageMask.ID] = signalTable;
                }

            }
            else
            {
                signalTable = this.messageSignalLists[messageMask.ID];
            }

            bool result;
            List<Signal> retVal = new List<Signal>(signalTable.Count);
            caliSignals = new List<Signal>(signalTable.Count);

            foreach (Signal value in signalTable)
            {
                caliSignals.Add(value.Clone() as Signal);
            }
            int signalNum = 0;
            //iterate through all mask signals to save them to the signaltable
            foreach (var signalMask in messageMask.Signals)
            {
                if ((ListCounterUsageType.UseForBytePositionName == signalMask.ListCounterUsage
                     || ListCounterUsageType.UseForBitPositionName == signalMask.ListCounterUsage))
                {
                    // A list signal is only filled on its own list item. On other items its slot
                    // is skipped but still counted, so signalNum stays aligned with the mask
                    // index.
                    if (signalMask.ForListItemCounterOnly != messageMask.ListItemCounter)
                    {
                        ++signalNum;
                        continue;
                    }
                }

                signalMask.ListItemCounter = messageMask.ListItemCounter;
                signalMask.VolatileFormat = messageMask.VolatileFormat;
                Signal signal = caliSignals[signalNum];
                result = true;

                switch (signalMask.DataType)
                {
                    case DataType.Unknown:
                    case DataType.SP_FLOAT:
                    case DataType.Bool:
                    case DataType.SP_UINT8:
                    case DataType.SP_INT8:
                    case DataType.SP_UINT16:
                    case DataType.SP_INT16:
                    case DataType.SP_UINTEGER:
                    case DataType.SP_INTEGER:
                    case DataType.SP_UINT64:
                    case DataType.SP_INT64:

                        // UseIDBits reads the value from the identifier bytes, and UseHeaderBits
                        // from the unshifted frame. All other signals read the shifted workdata.
                        signal.Value = signalMask.GetSignalValue(signalMask.UseIDBits ? BitConverter.GetBytes(item.Ident) : signalMask.UseHeaderBits ? item.Data : data);
                        result = signal.Value != null;
                        // A null value means the signal could not be unpacked. The failure is
                        // logged, and the signal is left out of the returned list.
                        if (!result)
                        { // Log CAN signal that could not be unpacked (probably too long)
                            string signalUnpackingFailureMessage = "GetSignals - unable to detect Signal: " + signalMask.Name;
                            LogFileManager.Instance.WriteToLogFile(signalUnpackingFailureMessage);
                        }
                        break;

                    case DataType.SP_MODE:
                        try
                        {
                            if (signal.Name == "Modsig_u16_udt_index")
                            {
                                modifier = Convert.ToInt32(signalMask.ConstantValue);
                            }
                            signal.Value = Convert.ToInt32(signalMask.ConstantValue);
                        }
                        catch { }
                        // Mode signals hold their constant only in caliSignals. They are never
                        // returned as interpreted signals.
                        result = false;
                        break;

                    case DataType.SP_STRING:
                        signal.Value = Convert.ToChar(signalMask.GetSignalValue(signalMask.UseHeaderBits ? item.Data : data));
                        break;

                    default:
                        result = false;
                        break;
                }

                // Signals named Time* or Zeit* are replaced by text. Example: 1.5 with
                // EPOCH_TIME_MILI_SEC becomes 1500, which gives 15,000,000 ticks and "00:00:01".
                // Nano and pico units add a fractional part. Values outside the long range format
                // as zero.
                if (signal.Name.StartsWith("Time") || signal.Name.StartsWith("Zeit"))
                {
                    double sourceVal = Convert.ToDouble(signal.Value);
                    long valueToFormat = 0;
                    long divider = 10000;
                    string secFractionFormat = "{0:D2}:{1:D2}:{2:D2}";
                    switch (signal.DataUnit)
                    {
                        case DataUnit.EPOCH_TIME_MILI_SEC:
                            sourceVal *= 1000;
                            break;
                        case DataUnit.EPOCH_TIME_NANO_SEC:
                            secFractionFormat += ":{3:D3}";
                            break;
                        case DataUnit.EPOCH_TIME_PICO_SEC:
                            secFractionFormat += ":{3:D6}";
                            sourceVal = sourceVal / 1000;
                            divider = divider / 1000;
                            break;
                        case DataUnit.TIME_SEC:
                            break;
                    }
                    if ((sourceVal <= (double)long.MaxValue) && (sourceVal >= (double)long.MinValue))
                    {
                        valueToFormat = Convert.ToInt64(sourceVal * 10000);
                    }
                    TimeSpan ts = new TimeSpan(valueToFormat);
                    signal.Value = string.Empty;
                    if ((ts.Days > 0))
                    {
                        // A day count is only printed when the span is at least one day, for
                        // example "2:03:04:05".
                        signal.Value = ts.Days.ToString() + ":";
                    }
                    long valInteger = (ts.Ticks % TimeSpan.TicksPerSecond) / divider;
                    signal.Value = signal.Value.ToString() + string.Format(secFractionFormat, ts.Hours, ts.Minutes,
                                                                 ts.Seconds, valInteger);
                }

                if (result)
                {
                    retVal.Add(signal);
                    signal.WasSet = true;
                }
                ++signalNum;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the message interpretation mask.
        /// </summary>
        /// <param name="dataItem">The data item.</param>
        /// <returns>List&lt;MessageInterpretationMask&gt;.</returns>
        private List<MessageInterpretationMask> getMessageInterpretationMask(SFDataItem dataItem)
        {
            CANInterpretationMask canMask;
            if (!this.getCanInterpretationMask(dataItem.CAN, out canMask))
            {
                return null;
            }
            // Port data items are looked up by port ID plus 0x0800 and port index. All other items
            // are looked up by CAN identifier.
            List<MessageInterpretationMask> rawMessageMasks = dataItem is PortDataItem ?
                getMessageInterpretationMask((dataItem as PortDataItem).PortID, (short)(dataItem as PortDataItem).PortIdx, canMask,
                    dataItem.Data) : getMessageInterpretationMask(dataItem.Ident, canMask, dataItem.Data);

            List<MessageInterpretationMask> messageMasks = new List<MessageInterpretationMask>();

            foreach (MessageInterpretationMask rawMessageMask in rawMessageMasks)
            {
                // Masks whose SensorNr lies beyond the in-process sensor list are skipped. This
                // prevents an index error further down.
                if ((int)rawMessageMask.SensorNr >= this.interpretedDataInProcess.SensorList.Count)
                    continue; // ignore messages for non-existing sensors

                Sensor protoSensor = this.interpretedDataInProcess.SensorList[(int)rawMessageMask.SensorNr];

                // A sensor defined with bus 0 matches any bus, and so does a sensor on a different
                // bus. Both fall through to the per-bus copy search below.
                if (protoSensor.BusNr != 0 && protoSensor.BusNr == dataItem.CAN)
                {
                    messageMasks.Add(rawMessageMask);
                    continue;
                } // is the standard sensor

                //searching for existing sensor
                Sensor existingSensor = null;
                // Copies are only searched after the prototype's own index, because they are
                // always appended at the end of the list.
                for (int i = (int)rawMessageMask.SensorNr + 1; i < this.interpretedDataInProcess.SensorList.Count; ++i)
                {
                    Sensor sensor = this.interpretedDataInProcess.SensorList[i];
                    if (sensor.SensorAliasName == protoSensor.SensorAliasName
                        && (sensor.BusNr == dataItem.CAN))
                    {
                        existingSensor = sensor;
                        break;
                    }
                }

                // Makes a per-bus copy of the prototype sensor. Its SensorNr equals the current
                // list count, and its name gets the bus number as a suffix, for example "Radar_2".
                // The copy is appended in the same way to CompleteSensorList, InterpretedData and
                // nofAddedTargetsInFrame. All of these are indexed by SensorNr, so they must stay
                // the same length.
                if (existingSensor == null)
                {
                    //Create extern sensor in case there is no local extern sensor
                    protoSensor.OptimizedClone(ref existingSensor);
                    existingSensor.SensorNr = (uint)this.interpretedDataInProcess.SensorList.Count;
                    existingSensor.BusNr = dataItem.CAN;
                    existingSensor.SensorName += "_" + existingSensor.BusNr.ToString();

                    Sensor sensor1 = null;
                    existingSensor.OptimizedClone(ref sensor1);
                    Sensor sensor2 = null;
                    existingSensor.OptimizedClone(ref sensor2);

                    this.CompleteSensorList.SensorList.Add(sensor1);
                    this.InterpretedData.SensorList.Add(sensor2);

                    this.interpretedDataInProcess.SensorList.Add(existingSensor);
                    this.nofAddedTargetsInFrame.Add(0);
                }

                // The frame is interpreted against a mask copy bound to the per-bus sensor. The
                // shared mask keeps its original SensorNr.
                MessageInterpretationMask modifiedMessageMask = MessageInterpretationMask.Create(rawMessageMask, existingSensor.SensorNr);

                if (modifiedMessageMask != null)
                {
                    messageMasks.Add(modifiedMessageMask);
                }
            }

            return messageMasks;
        }

        /// <summary>
        /// Gets the message interpretation mask.
        /// </summary>
        /// <param name="ident">The ident.</param>
        /// <param name="canMask">The can mask.</param>
        /// <param name="data">The data.</param>
        /// <returns>List&lt;MessageInterpretationMask&gt;.</returns>
        private List<MessageInterpretationMask> getMessageInterpretationMask(uint ident, CANInterpretationMask canMask, byte[] data)
        {
            List<MessageInterpretationMask> maskList = new List<MessageInterpretationMask>();

            if (canMask.MessageMasks.ContainsKey(ident))
            {
                foreach (var mask in canMask.MessageMasks[ident])
                {
                    if (mask.ListDataOffset != 0 || mask.CheckModeSignal(data))
                    {
                        maskList.Add(mask);
                    }
                }
            }
            return maskList;
        }



        /// <summary>
        /// Gets the message interpretation mask.
        /// </summary>
        /// <param name="portID">The port identifier.</param>
        /// <param name="portidx">The portidx.</param>
        /// <param name="canMask">The can mask.</param>
        /// <param name="data">The data.</param>
        /// <returns>List&lt;MessageInterpretationMask&gt;.</returns>
        private List<MessageInterpretationMask> getMessageInterpretationMask(uint portID, short portidx, CANInterpretationMask canMask, byte[] data)
        {
            List<MessageInterpretationMask> maskList = new List<MessageInterpretationMask>();

            if (canMask.MessageMasks.ContainsKey(portID + (uint)0x0800))        // Mask extended headers if present
            {
                foreach (var mask in canMask.MessageMasks[portID + (uint)0x0800])       // Mask extended headers if present
                {
                    if (portidx == mask.PortIdx)
                    {
                        if (mask.ListDataOffset != 0 || mask.CheckModeSignal(data))
                        {
                            maskList.Add(mask);
                        }
                    }
                }
            }
            return maskList;
        }

        /// <summary>
        /// Gets the can interpretation mask.
        /// </summary>
        /// <param name="canNr">The can nr.</param>
        /// <param name="outCANMask">The out can mask.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool getCanInterpretationMask(int canNr, out CANInterpretationMask outCANMask)
        {
            // Looks up the mask for the exact bus first. If there is none, the bus-0 mask is used
            // as a catch-all.
            if (canInterpretationAll.ContainsKey(canNr))
            {
                outCANMask = canInterpretationAll[canNr];
                return true;
            }
            if (canInterpretationAll.ContainsKey(0))
            {
                outCANMask = canInterpretationAll[0];
                return true;
            }
            else
            {
                outCANMask = default(CANInterpretationMask);
                return false;
            }
        }

        /// <summary>
        /// Crcs for UAT sensor
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="sensor">The sensor.</param>
        /// <param name="newCompleteSensor">if set to <c>true</c> [new complete sensor].</param>
        private void CRCForUATSensor(byte[] data, Sensor sensor, bool newCompleteSensor)
        {
            // Keeps CRC state per sensor number across calls. Running words and per-target
            // checksums survive until the sensor's frame is checked.
            uint key = sensor.SensorNr;

            // initialize entries for current sensors
            if (!wordsForUATResponseCRC_dictionary.Keys.Contains(key))
            {
                this.wordsForUATResponseCRC_dictionary[key] = new List<ushort>();
            }
            if (!crcValueForEachTarget_dictionary.Keys.Contains(key))
            {
                this.crcValueForEachTarget_dictionary[key] = new List<Tuple<ushort, ushort>>();
            }

            // The first two data bytes (little-endian) hold the message ID that drives the CRC
            // state machine below.
            ushort msg_id = BitConverter.ToUInt16(data, 0);

            //check if legacy crc
            if (sensor.InterpretationType == (int)InterpretationTypes.UfcpUat256Sensor)
            {
                //check if final word was hit. If yes compare searched value with current sensor crc val
                if (newCompleteSensor)
                {
                    Signal crc16 = InterpretedCANData.GetSignal(sensor.ControlSignals, "CRC");
                    if (crc16 != null)
                    {
                        ushort sn_crc = Convert.ToUInt16(crc16.Value);
                        // No comparison is made until at least one data message has started a
                        // running CRC for this sensor.
                        if (calculatedUATCRCs.ContainsKey(key) && !CheckCRCs(4, sn_crc, calculatedUATCRCs[key]))
                        {
                            foreach (List<Signal> targetValues in sensor.TargetSignals)
                            {
                                InterpretedCANData.GetSignal(targetValues, "Result")?.setValue(10);
                            }
                        }
                    }

                    calculatedUATCRCs[key] = CRC16.FFFF.InitValue;
                }

                else if (CalcUtil.IsInRange<ushort>(msg_id, (ushort)0x4278, (ushort)0x427A))
                {
                    byte[] partial_data = new byte[5];
                    Array.Copy(data, 3, partial_data, 0, 5);
                    if (!calculatedUATCRCs.ContainsKey(key))
                    {
                        calculatedUATCRCs[key] = CRC16.FFFF.InitValue;
                    }
                    calculatedUATCRCs[key] = CRC16.FFFF.ComputeChecksum(calculatedUATCRCs[key], partial_data);
                }
            }
            else   //CRC for UAT 256 Plus, CRC for both messages will now be calculated in here.
            {
                List<Tuple<ushort, ushort>> localCrcVal = crcValueForEachTarget_dictionary[key];
                // The Plus variant receives one checksum pair per target. When 0x4268 arrives with
                // a completed sensor, each target's CRC signal is checked against both the legacy
                // and the CRC16 value computed for that target index. A mismatch marks the
                // target's Result as 10.
                if ((msg_id == 0x4268) & newCompleteSensor) //final word - target list ended
                {
                    //after every CRC check values should be discarded. New CRC will be sent for each target
                    for (int i = 0; i < sensor.TargetSignals.Count; i++)
                    {
                        // Targets beyond the collected checksums are not checked.
                        if (i >= localCrcVal.Count) break;
                        ushort lsn_crc = BitConverter.ToUInt16(data, 2);
                        ushort sn_crc = Convert.ToUInt16(InterpretedCANData.GetSignalValue(sensor.TargetSignals[i], "CRC"));
                        if (!CheckCRCs(lsn_crc, sn_crc, localCrcVal[i].Item1, localCrcVal[i].Item2))
                        {
                            InterpretedCANData.GetSignal(sensor.TargetSignals[i], "Result")?.setValue(10);
                        }
                    }
                }
                else if (CalcUtil.IsInRange<ushort>(msg_id, (ushort)0x4269, (ushort)0x4277)) // data message
                {
                    ushort message_index = BitConverter.ToUInt16(data, 2);
                    List<ushort> values = this.wordsForUATResponseCRC_dictionary[key];
                    // Collects the words of one target's response. The word at offset 4 is left
                    // out for 0x426A, 0x426D and 0x4272. Messages 0x426B, 0x4270 and 0x4277 close
                    // a chunk: both checksums are computed over the words gathered so far, and the
                    // words are then cleared.
                    values.Add(message_index);
                    if (!CalcUtil.EqualsAny<ushort>(msg_id, new ushort[] { 0x426A, 0x426D, 0x4272 }))
                        values.Add(BitConverter.ToUInt16(data, 4));

                    values.Add(BitConverter.ToUInt16(data, 6));

                    if (CalcUtil.EqualsAny<ushort>(msg_id, new ushort[] { 0x426B, 0x4270, 0x4277 }))
                    {
                        ushort legacy_checksum = LegacyCRC.CalcCRC16((ushort)0xFFFF, values);
                        List<byte> information = new List<byte>();
                        foreach (ushort val in values)
                        {
                            information.AddRange(BitConverter.GetBytes(val));
                        }
                        ushort crc_checksum = CRC16.FFFF.ComputeChecksum(information.ToArray());
                        // Pads the list with (0, 0) up to message_index, capped at 128 entries. An
                        // index of 128 or more is never stored.
                        while (localCrcVal.Count <= message_index & localCrcVal.Count < 128) // pre-fill list
                        {
                            localCrcVal.Add(new Tuple<ushort, ushort>((ushort)0, (ushort)0));
                        }
                        if (message_index < localCrcVal.Count) // replace value, if the last chunk is missing the list will not be filled
                        {
                            localCrcVal[message_index] = new Tuple<ushort, ushort>(legacy_checksum, crc_checksum);
                        }
                        values.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Checks the CR cs.
        /// </summary>
        /// <param name="uatVersion">The uat version.</param>
        /// <param name="receivedCRC">The received CRC.</param>
        /// <param name="calculatedCRCs">The calculated CRCs.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private bool CheckCRCs(int uatVersion, ushort receivedCRC, params ushort[] calculatedCRCs)
        {
            // A match with any of the given checksums passes. On a mismatch an error with the
            // expected and received values in hex is logged, for example "0x1A2B".
            if (!CalcUtil.EqualsAny<ushort>(receivedCRC, calculatedCRCs))
            {
                string calculatedCRCsString = "N/A";
                if (calculatedCRCs.Length > 1)
                {
                    calculatedCRCsString = "[" + string.Join(", ", calculatedCRCs) + "]";
                }
                else if (calculatedCRCs.Length == 1)
                {
                    calculatedCRCsString = "0x" + calculatedCRCs[0].ToString("X4");
                }

                ErrorManager.Instance.HandleError(
                    string.Format(Resources.error_WrongUATResponseCRC, uatVersion, calculatedCRCsString, "0x" + receivedCRC.ToString("X4")),
                    SwitchLevel.Info
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// Shifts the data.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="bytesToUse">The bytes to use.</param>
        /// <param name="sourceData">The source data.</param>
        /// <param name="workdata">The workdata.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private static bool shiftData(MessageInterpretationMask messageMask, ref int bytesToUse, byte[] sourceData, ref byte[] workdata)
        {
            // Cuts off the leading ListDataOffset bytes so that list item 0 starts at index 0.
            // Example: 64 data bytes with offset 2 give bytesToUse 62, and workdata then holds
            // source bytes 2..63. It fails when not even one ListDataShift step fits in the rest.
            bytesToUse -= messageMask.ListDataOffset;
            if (messageMask.ListDataShift > bytesToUse)
            {
                return false;
            }
            // Reuses the caller's buffer only when it already has the right length. Otherwise
            // workdata is reallocated, so dataItem.Data itself is never written here.
            if (workdata.Length != bytesToUse)
            {
                workdata = new byte[bytesToUse];
            }

            System.Array.Copy(sourceData, messageMask.ListDataOffset, workdata, 0, bytesToUse);

            return true;
        }

        /// <summary>
        /// Shifts the work data.
        /// </summary>
        /// <param name="messageMask">The message mask.</param>
        /// <param name="bytesToUse">The bytes to use.</param>
        /// <param name="workdata">The workdata.</param>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise.</returns>
        private static bool shiftWorkData(MessageInterpretationMask messageMask, ref int bytesToUse, ref byte[] workdata)
        {
            // Moves the next list item to the front of workdata for the next loop pass. Example:
            // bytesToUse 62 and ListDataShift 8 give 54 bytes, which are copied from index 8 to
            // index 0. Array.Copy handles the overlapping source and destination correctly. It
            // returns false once fewer than ListDataShift bytes remain, and the caller then leaves
            // the list loop.
            bytesToUse = bytesToUse - messageMask.ListDataShift;
            if (bytesToUse < messageMask.ListDataShift)
            {
                return false;
            }

            System.Array.Copy(workdata, messageMask.ListDataShift, workdata, 0, bytesToUse);

            return true;
        }

        /// <summary>
        /// Splits the identifier ranges.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>List&lt;List&lt;System.UInt32&gt;&gt;.</returns>
        private static List<List<uint>> SplitIdentifierRanges(List<uint> input)
        {
            List<List<uint>> resultList = new List<List<uint>>();

            if (input == null || input.Count == 0)
                return resultList;

            List<uint> currentSubList = new List<uint>();

            // Cuts the ID list wherever the next value is not exactly one higher. Example: [0x100,
            // 0x101, 0x102, 0x110] gives [[0x100..0x102], [0x110]]. The subtraction is unsigned,
            // so a falling value wraps to a large number and also starts a new range. A
            // single-element list gives one range.
            for (int i = 0; i < input.Count - 1; ++i)
            {
                currentSubList.Add(input[i]);

                // not contiguous anymore
                if (input[i + 1] - input[i] > 1)
                {
                    resultList.Add(currentSubList);
                    currentSubList = new List<uint>();
                }
            }

            currentSubList.Add(input[input.Count - 1]);
            resultList.Add(currentSubList);
            return resultList;
        }

        /// <summary>
        /// Plays the beep.
        /// </summary>
        private void PlayBeep()
        {
            switch (settings.PlayBeep)
            {
                case InterpretationSettings.PlayBeepOptions.IntSpeaker:
                    // Beeps on a thread-pool thread, so interpretation does not wait for the
                    // sound.
                    new Action(() => { System.Console.Beep(261, 30); }).BeginInvoke(null, null);
                    break;
                case InterpretationSettings.PlayBeepOptions.ExtSpeaker:
                    new Action(() => { System.Media.SystemSounds.Beep.Play(); }).BeginInvoke(null, null);
                    break;
            }
        }

        /// <summary>Delegate called with the interpreted data of a newly loaded CAN specification.</summary>
        public delegate void PreviewNewCANSpec(SmartFrame.Basic.CANSpec.InterpretedCANData rawCANSpec);
        /// <summary>Delegate that provides the device mapping.</summary>
        public delegate SmartFrame.Basic.CANSpec.ICANSpecDeviceMapping GetDeviceMappingDelegate();
        /// <summary>Delegate that provides the copy mode overrides.</summary>
        public delegate Dictionary<SmartFrame.Basic.CANSpec.InterpretationTypes, SmartFrame.Basic.CANSpec.CANSpecCopyModes> GetCopyModesOverridesDelegate();
    }
}
