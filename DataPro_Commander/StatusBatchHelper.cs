using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// Encapsulate the handling of batches for status requests.
    /// <para>
    /// The communication is either established by using the functions for synchronous calls that block until the return is established or a time out was reached. These functions return null in case of time out. Otherwise the return value indicates the outcome of the requests. Time outs for retrieval are set by default to 2 seconds for retrieved the data. Only data that is actually missing is queried and assigned the masks defined in the requests are considered for fetching the missing data.
    /// </para>
    /// <para>
    /// Alternatively asynchronous calls are possible. These are mapped to the very same methods executed in a thread. Handling and result polling is the responsibility of the user.
    /// </para>
    /// </summary>
    public class StatusBatchHelper
    {
        /// <summary>
        /// Interface version of a request template that asks for the values whatever version the
        /// device has (negative: checked when the result is fetched).
        /// </summary>
        public const int SendBackEverything = -1;

        #region General infrastructure

        /// <summary>
        /// The object used for sending instructions, waiting for events and reading back status information.
        /// </summary>
        public ParameterBatchHelper BatchHelper
        {
            get;
            private set;
        }

        /// <summary>
        /// If set, used for identifying the queried device given an incoming CAN message for a status request.
        /// </summary>
        public ICANSpecMapping CANSpecMapping
        {
            get;
            set;
        }

        /// <summary>
        /// defines the different requests
        /// </summary>
        public class RequestTemplate
        {
            /// <summary>
            /// Defines the interpretation type
            /// </summary>
            public InterpretationTypes Type { get; set; }

            /// <summary>
            /// The mask bits set define the status values that should be updated. All bits set result in all status values that can be defined with the given interpretation type queried. The bit definitions depends on the given interpretation type.
            /// </summary>
            public ulong Mask { get; set; }

            /// <summary>
            /// The interface of the device that is filled with the status results obtained.
            /// </summary>
            public SmartFrame.Basic.SMSInterfaceUtils.InterfaceID InterfaceID { get; set; }

            /// <summary>
            /// <para>The interface version to which the status request are applied.</para>
            /// <para>If set negative, the interface version of the device, when the request is sent out, is used.</para>
            /// </summary>
            public int DefinedForVersion { get; set; }

            /// <summary>
            /// Creates a new request template from the given data.
            /// </summary>
            /// <param name="type">The interpretation type of the status requests.</param>
            /// <param name="mask">The mask indicating the status values requested (bits) for the given type.</param>
            /// <param name="ifcID">The interface ID to be used in the requests.</param>
            /// <param name="forVersion">The interface version to be used in the requests. Negative values identify a version check that is performed right before a result is fetched from the device.</param>
            public RequestTemplate(InterpretationTypes type, ulong mask, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ifcID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, int forVersion = 0)
            {
                Type = type;
                Mask = mask;
                InterfaceID = ifcID;
                DefinedForVersion = forVersion;
            }
        }

        /// <summary>
        /// Encapsulates a buffered status value
        /// </summary>
        private List<StatusRequest> BufferedRequests { get; set; } = new List<StatusRequest>();


        private Object bufferLock = new Object();

        /// <summary>
        /// The constructor required the parameter batch helper to perform the actual communication with the device.
        /// </summary>
        /// <param name="batchHelper">The actually available batch helper.</param>
        public StatusBatchHelper(ParameterBatchHelper batchHelper)
        {
            BatchHelper = batchHelper;
        }

        /// <summary>
        /// used for reacting on received status repsonses; can be attached to an event handler for incoming interpreted CAN messages
        /// </summary>
        /// <param name="sender">the sender of the event; not evaluated but required to meet event handler signatures</param>
        /// <param name="args">the arguments incoming with the interpretation event</param>
        public void HandleInterpretedCANData(Object sender, IntrpretedMessageEventArgs args)
        {
            // Messages of interpretation types this helper does not handle are ignored, and so are
            // events that carry no message.
            if ((null != args?.Message) && UseInterpretationType((InterpretationTypes)args.Message.InterpretationType))
            {
                var result = HandleStatus(args);
                HandleResult(result);
            }
        }

        /// <summary>
        /// used for reacting on received status responses; can be attached to an event handler for incoming interpreted channel container
        /// </summary>
        /// <param name="sender">the sender of the event; not evaluated but required to meet event handler signatures</param>
        /// <param name="e">the arguments incoming with the interpretation event</param>
        public void HandleInterpretedChannel(Object sender, IInterpretedChannel e)
        {
            // A channel of an unused type yields null, which HandleResult ignores.
            var result = UseInterpretationType(e.InterpretationType) ? HandleStatus(e) : null;
            HandleResult(result);
        }

        /// <summary>
        /// handles results from incoming interpretation or interpreted channels
        /// </summary>
        /// <param name="result">the status result from the incoming event</param>
        private void HandleResult(IStatusResult result)
        {
            if (null == result)
            {
                return;
            }
            // Subscribers, such as the handler attached by UpdateRequests, are notified before the
            // buffered list is checked. Both can assign a result to the same request.
            HandleStatusResult?.Invoke(result);
            lock(bufferLock)
            {
                StatusRequest buffer = null;
                if (BufferedRequests.Any())
                {
                    // Only the first buffered request that is still unresolved and matches the
                    // result takes it, so duplicate requests are resolved one event at a time.
                    buffer = BufferedRequests.FirstOrDefault(a => (null == a.Result) && (result?.Matches(a) == true) );
                }
                if (null != buffer)
                {
                    buffer.Result = result;
                }
            }

        }

        /// <summary>
        /// event type to buffer incoming and/or relevant status results in request lists
        /// </summary>
        /// <param name="result">the status result from the incoming event</param>
        public delegate void StatusResultHandler(IStatusResult result);
        
        /// <summary>
        /// Used for buffering status results during queries. An incoming status result is added to request handler list for outstanding results (if any)
        /// </summary>
        public event StatusResultHandler HandleStatusResult;
        #endregion
        #region locally defined types handling
        /// <summary>
        /// Determines whether the interpretation type given is used in the StatusBatchHelper class
        /// </summary>
        /// <param name="interType">the interpretation type to be examined</param>
        /// <returns>returns true if this interperation type is used</returns>
        private static bool UseInterpretationType(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.CONFIG:
                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO:
                case InterpretationTypes.TRK_FW_VERSION_INFO:
                case InterpretationTypes.EVENT_RECORDER_STATUS:
                case InterpretationTypes.PARK_ASSIST_INFO:
                case InterpretationTypes.BRAKE_RESULT:
                    return true;

                // 1000 series
                case InterpretationTypes.POLYGON_STATUS_INFO:
                case InterpretationTypes.SPLINE_INFO_DATA:
                case InterpretationTypes.PDI_INFO:
                case InterpretationTypes.DATA_TM_VERSION_INFO:
                case InterpretationTypes.DPM_APP_STATUS_INFO:
                case InterpretationTypes.TRK_STATUS_INFO:
                case InterpretationTypes.DPM_APP_STATUS_INFO_V2:
                case InterpretationTypes.TRK_STATUS_INFO_V2:
                case InterpretationTypes.SPLINE_INFO_DATA_V2:
                case InterpretationTypes.TRACKING_EXTERNAL_SLOT_OCC:
                case InterpretationTypes.POLYGON_APPL_STATUS_INFO:
                case InterpretationTypes.MOD_DELAY_COMP:
                case InterpretationTypes.DYNAMIC_COMP:
                case InterpretationTypes.BASE_INTERFACE_INFO:
                case InterpretationTypes.USER_INTERFACE_INFO:
                case InterpretationTypes.BRAKE_RESULT_V2:
                case InterpretationTypes.RADAR_CONTROL_INFO:

                    return true;
                default: return false;
            }
        }

        #endregion
        #region sensor specific query and result functions
        /// <summary>
        /// get the status result for the given request object
        /// </summary>
        /// <param name="channel">container of result information incoming from interperted response</param>
        /// <returns>the result of the given request</returns>
        private InterpretedStatusResult HandleStatus(IInterpretedChannel channel)
        {
            // ToDictionary throws if two signals share a name.
            var signal = channel.Signals.ToDictionary(a => a.Name, b => b);

            return new InterpretedStatusResult(channel.Bus, (int)channel.Source, channel.InterpretationType, null, signal);
        }
        /// <summary>
        /// get the status result from incoming interpretation event
        /// </summary>
        /// <param name="args">The Incoming arguments</param>
        /// <returns>the result of the given request</returns>
        private InterpretedStatusResult HandleStatus(IntrpretedMessageEventArgs args)
        {
            // Without a CAN spec mapping, the sending device cannot be identified, so incoming
            // interpreted messages cannot be matched and are dropped.
            if (null == CANSpecMapping)
            {
                return null;
            }
            var ident = CANSpecMapping.IdentToID(args.Data.TriggerdCANFrame.Ident);
            var signals = args.Message.ControlSignals.ToDictionary(a => a.Name, b => (IInterpretedSignal)b);

            return new InterpretedStatusResult(args.Message.BusNr, (int)ident, (InterpretationTypes)(int)args.Message.InterpretationType, null, signals);
        }

        /// <summary>
        /// Retrieves a request data type attached to an interpretation type providing file based structures with identifier mappings
        /// </summary>
        /// <param name="type">Interpretation type of interest</param>
        public static Type GetDefaultRequestDataType(InterpretationTypes type)
        {
            switch (InterpretationTypeUtil.refInterpretationType(type))
            {
                case InterpretationTypes.DPM_APP_STATUS_INFO:
                    return typeof(AppTMStatus);
                case InterpretationTypes.TRK_STATUS_INFO:
                    return typeof(TrackingStatus);
                case InterpretationTypes.SPLINE_INFO_DATA:
                    return typeof(SplineStatus);
                case InterpretationTypes.POLYGON_STATUS_INFO:
                    return typeof(PolygonStatus);
                case InterpretationTypes.PDI_INFO:
                    return typeof(PDIInfo);
                case InterpretationTypes.DATA_TM_VERSION_INFO:
                case InterpretationTypes.MOD_DELAY:
                    return typeof(TMInterfaceInfo);
                case InterpretationTypes.BOOTLOADER_VERSION_INFO_V2:
                    return typeof(BootloaderStatus);
                case InterpretationTypes.MOD_CONTROL_INFO:
                    return typeof(ModControlStatus);
                case InterpretationTypes.RADAR_CONTROL_INFO:
                    return typeof(RadarControlStatus);
                case InterpretationTypes.BASE_INTERFACE_INFO:
                    return typeof(BaseInterfaceInfo);
                case InterpretationTypes.USER_INTERFACE_INFO:
                    return typeof(UserInterfaceInfo);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Provides a default mask for updating the status fields with respect to the given interpretation type
        /// using a mask of all ones.
        /// </summary>
        /// <param name="interType">interpretation type of interest</param>
        /// <returns>returns the default mask</returns>
        public static ulong GetDefaultUpdateMask(InterpretationTypes interType)
        {
            switch (interType)
            {
                // 1000 series
                case InterpretationTypes.DPM_APP_STATUS_INFO_V2:
                case InterpretationTypes.TRK_STATUS_INFO_V2:
                    return 0x0003;

                case InterpretationTypes.SPLINE_INFO_DATA_V2:
                case InterpretationTypes.POLYGON_APPL_STATUS_INFO:
                case InterpretationTypes.BRAKE_RESULT_V2:
                    return 0x0001;

                case InterpretationTypes.TRACKING_EXTERNAL_SLOT_OCC:
                    return 0x001C;

                case InterpretationTypes.EVENT_RECORDER_STATUS:
                    return 0x000F;

                case InterpretationTypes.MOD_DELAY_COMP:
                    return 0x0006;

                case InterpretationTypes.DYNAMIC_COMP:
                    return 0x0018;

                case InterpretationTypes.TRK_FW_VERSION_INFO_V3:
                    return 0x0002;

                case InterpretationTypes.EVENT_RECORDING_INFO:
                    return 0x000E;

                case InterpretationTypes.DIAGNOSIS_RESULT:
                    return 0x0010;

                case InterpretationTypes.TRK_FW_VERSION_INFO_V4:
                    return 0x00F0;

                case InterpretationTypes.DATA_TM_VERSION_INFO_V4:
                    return 0x0F00;

                case InterpretationTypes.EVENT_RECORDING_INFO_V2:
                    return 0x1000;

                case InterpretationTypes.TRACKING_EXTERNAL_SLOT_OCC_V4:  
                    return 0xF000;

                case InterpretationTypes.ANGLE_CAL_STATUS:
                    return 0xF0000;

                case InterpretationTypes.OPEN_LD_FAULT_INFO_V3:
                    return 0xF00000;

                case InterpretationTypes.OPEN_LD_FAULT_INFO_V2:
                    return 0x3000000;

                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO_V3:
                    return 0x10D2;

                case InterpretationTypes.OPEN_LD_FAULT_INFO_1_14:
                    return 0x78000; 

                case InterpretationTypes.BLOCKAGE_FAULT_INFO_V2:
                    return 0x38000;

                case InterpretationTypes.BLOCKAGE_FAULT_INFO_1_14:
                    return 0xC000; 

                case InterpretationTypes.BOOTLOADER_VERSION_INFO:
                    return 0x0031;

                case InterpretationTypes.OPEN_LD_BLOCK_INFO:
                    return 0xC1BF;

                case InterpretationTypes.INTERFACE_CONFIGURATION:
                    return 4;

                case InterpretationTypes.INTERFACE_CONFIGURATION_V3:
                    return 0x003F;

                case InterpretationTypes.TM_STATUS_INFO:
                    return 0x001B;

                case InterpretationTypes.BLOCKAGE_FAULT_INFO_V3:
                    return 4;

                case InterpretationTypes.ANTENNA_CONFIG_INFO:
                    return 0x0100;

                case InterpretationTypes.OPERATION_MODE_INFO:
                    return 0x0080;

                case InterpretationTypes.VOLTAGE_INFO:
                    return 0x0200;

                case InterpretationTypes.TEMPERATURE_INFO:
                    return 0x0400;

                case InterpretationTypes.OPEN_LD_FAULT_INFO_V4:
                    return 0x180000;

                case InterpretationTypes.INTERFACE_CONFIGURATION_V4:
                    return 0x3800000;

                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO:
                    return 0x80000000;

                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO_V2:
                    return 0x100000000;

                case InterpretationTypes.BASE_INTERFACE_INFO:
                    return 0x00380000;
                case InterpretationTypes.USER_INTERFACE_INFO:
                    return 0x01C00000;
                case InterpretationTypes.RADAR_CONTROL_INFO:
                    return 0x1C02;

                default:
                    // Unlisted types ask for every status value. The listed masks choose the bits
                    // that are updated by default for each type.
                    return UInt64.MaxValue;
            }
        }
        #endregion

        #region Query for defined status

        /// <summary>
        /// <para>
        /// Requests status values as defined by the requests given. The requests are obtained from the given foster.
        /// </para>
        /// <para>
        /// Results are assigned to the objects given in the requests provided.
        /// </para>
        /// <para>
        /// In case of problems (such as unavailable features, version mismatch, time out) the result of a request is given as null.
        /// </para>
        /// </summary>
        /// <param name="foster">An object able to define how the requests are to be created and how the results should be mapped. May not be null!</param>
        /// <param name="deviceInfo">the device information to be used when the request are created. May not be null. Info required in the foster object</param>
        /// <param name="templates">may not be null or empty. <see cref="RequestTemplate"/>
        /// </param>
        /// <returns>A collection of status requests created or null in case of problems</returns>
        public static ICollection<StatusRequest> GetRequests(IDeviceFoster foster, IDeviceSWInfo deviceInfo, ICollection<RequestTemplate> templates)
        {
            // The foster is not checked here. A null foster throws inside the try and ends up as a
            // null result.
            if((null == deviceInfo) || (null == templates) || !templates.Any() )
            {
                return null;
            }
            try
            {
                var maskList = new Dictionary<Type, ulong>();       // mask to determine which data type is used along the mask bits. The integer is a mask of the mask given.
                var requests = new List<StatusRequest>();           // collect the list of requests to be created
                foreach (RequestTemplate template in templates)     // parse the templates
                {
                    var statusMask = template.Mask;
                    maskList.Clear();                               // collect masks with respect to the data structure defined (determined by the foster)

                    // Each set bit of the template mask is cleared once it is handled, and the
                    // loop stops as soon as the mask is empty. The foster may rewrite the bit
                    // index in locMask, so the bits are regrouped by the data type it returns.
                    // Each data type then becomes one request carrying the collected bits.
                    for (int i = 0; i < 64 && 0 != statusMask; ++i)
                    {
                        if (statusMask.IsBitSet(i))                 // test each bit as long as the complete mask is not identified to all be defined with a foster
                        {
                            statusMask = statusMask.ResetBit(i);    // rest each identified bit from the status mask
                            int locMask = i;                        // collect the data requested for this status value
                            // If the foster returns no data type, that status bit is dropped
                            // without a request being made.
                            Type fosterType = foster.GetRequestData(deviceInfo, template.Type, ref locMask);
                            if (null != fosterType)                 // if data structure information could be retrieved
                            {
                                if (!maskList.ContainsKey(fosterType))
                                {
                                    maskList[fosterType] = 0ul.SetBit(locMask);
                                }
                                else
                                {
                                    maskList[fosterType] = maskList[fosterType].SetBit(locMask);
                                }
                            }
                        }
                    }
                    foreach (var maskKey in maskList.Keys)
                    {
                        // When no bit maps to a data type, the template adds no request at all,
                        // and the returned list may end up empty rather than null.
                        requests.Add(new StatusRequest(deviceInfo, template.Type, maskKey, template.InterfaceID, template.DefinedForVersion, maskList[maskKey]));
                    }
                }
                return requests;
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Fetches or queries all outstanding results for the requests given. The requests given have to be created to match the DataType given and the mask to be used. 
        /// </summary>
        /// <param name="requests">A collection of requests to be resolved. May not be null and may not contain duplicates. <see cref="GetRequests(IDeviceFoster, IDeviceSWInfo, ICollection{RequestTemplate})"/></param>
        /// <param name="timeOut">the maximum amount of time to be consumed by this function</param>
        /// <param name="minExpectedTime">A minimum time span to be consumed by this query. Due to the fact that some responses are not guaranteed to be listed in the CAN Spec when the message is send out, additional error handling and waiting times have to be granted. This time is always consumed in the full, even if all data has been fetched. It a value greater zero is given.</param>
        /// <param name="maxExpectedTime">the maximum time expected to fetch all responses. Values bigger than zero allow the functions to terminate before the given time but not after it.</param>
        /// <param name="caller">A caller object in case synchronization is an issue</param>
        /// <returns>true, if all responses where fetched or the queries already resulted in a positive result otherwise false</returns>
        public bool UpdateRequests(IEnumerable<StatusRequest> requests, long timeOut = 2000, long minExpectedTime = 500, long maxExpectedTime = -1, object caller = null)
        {

            // An empty collection counts as fully resolved. A null collection throws here.
            if(!requests.Any())
            {
                return true;
            }
            // The lock goes to the caller when one is given, otherwise to this helper. Callers
            // that share a caller object are serialised together.
            object lockingObject = (null != caller) ? caller : this;         // use caller if given or this object itself
            // If the synchronizer cannot be entered within its default timeout, the method returns
            // false without sending anything. The handler has not been attached yet at this point,
            // so nothing needs undoing.
            if (!BatchHelper.Synchronizer.Enter(lockingObject, ActionSynchronizer.DefaultActionTimeout, "UpdateRequests"))       // obtain the object itself as a lock for access synchronisation. The same may call, this function again.
            {
                return false;
            }
            // The handler exists only for the length of this call and fills in results that arrive
            // as events while the batch runs.
            CANMessageRequestHandler requestHandler = new CANMessageRequestHandler(requests);     // create the handler for the result delegate. Has to be available for the time this function is executed.
            HandleStatusResult += requestHandler.ResultHandler;                                         // register the result delegate (this)
            try
            {
                // The minimum wait is capped at a quarter of the overall timeout, so each round
                // still leaves room for retries. With the defaults of 2000 and 500, the cap is 500
                // and nothing changes. A timeout of 1000 lowers the minimum to 250.
                if(minExpectedTime > (timeOut/4))
                {
                    minExpectedTime = timeOut / 4;
                }
                // The deadline is taken from Environment.TickCount, which is an int counter that
                // wraps around. ThreadUtils.TimeoutReached decides how it is compared.
                var subThreadTimeOut = Environment.TickCount + timeOut;           // set the time out for the sub threads
                do
                {
                    // QueryRequests returns false when no request is still unresolved with a query
                    // action, so requests already answered, for example by events, end the call
                    // successfully before anything is sent.
                    if(!QueryRequests(requests))                // if all requests are already resolved, everything is done (e.g. already configured requests)
                    {
                        return true;
                    }
                    var minTime = Environment.TickCount + minExpectedTime;  // define the point in time required at a minimum
                    bool aborted = false;
                    // Results are read only after the batch reports completion or an abort.
                    // Reading earlier could miss responses whose arrival is announced later than
                    // the command's own reply.
                    bool ret = BatchHelper.StartAndWaitForBatchWithTimeOut(Convert.ToInt32(maxExpectedTime), out aborted);  // we have to wait, since fetching results before the response (also in case of an abort should be avoided, since the announcement of incoming response may not be timely with respect to the commands time response)
                    // The remaining part of the minimum time is always slept away, even if every
                    // result already arrived, because some responses are not listed in the CAN
                    // spec when the message is sent out.
                    if(!ThreadUtils.TimeoutReached(minTime))
                    {
                        Thread.Sleep(Convert.ToInt32(minTime - Environment.TickCount));
                    }
                    if (FetchResults(requests))                        // all data finally is received
                    {
                        return true;                                // return status 
                    }
                    // A batch that failed or was aborted is not repeated. The call returns false
                    // at once, even if the overall timeout has not been reached.
                    if(!ret || aborted)                                // if the command was aborted, we may not be make an attempt to repeat
                    {
                        return false;
                    }
                } while(!ThreadUtils.TimeoutReached(subThreadTimeOut)); // attempt that repeatedly, as long as we don't exceed the time out defined (has to be timely with respect to the next query step)
            }
            finally
            {
                // Cleanup runs on every exit path. The handler is detached, the buffered requests
                // are dropped, the received parameters and the batch are reset, and only then is
                // the synchronizer released, so the next caller starts from an empty state.
                HandleStatusResult -= requestHandler.ResultHandler;                  // remove this object from the event delegate handling
                lock (bufferLock)
                {
                    BufferedRequests.Clear();
                }
                BatchHelper.ClearAllReceivedParameter();            // rest all incoming responses
                BatchHelper.ResetBatch();                           // reset the batch execution handling. The batch may be consumed (empty queue) but still active (running = true).
                BatchHelper.Synchronizer.Exit(lockingObject);       // release the synchronization lock
            }
            return false;
        }

        /// <summary>
        /// Handling for incoming results
        /// </summary>
        private class CANMessageRequestHandler
        {
            IEnumerable<StatusRequest> Requests;
            /// <summary>
            /// Creates a new handler
            /// </summary>
            /// <param name="requests">the list of requests managed. May not be null.</param>
            public CANMessageRequestHandler(IEnumerable<StatusRequest> requests)
            {
                Requests = requests;
            }

            /// <summary>
            /// The result delegate for incoming results
            /// </summary>
            /// <param name="result">Incoming results as delegated from sender</param>
            public void ResultHandler(IStatusResult result)
            {
                if(null == result)
                {
                    return;
                }
                foreach(var req in Requests)
                {
                    if((null == req.Result) && result.Matches(req))
                    {
                        req.Result = result;
                        return;
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Fetches or queries all outstanding results for the requests given. The requests given have to be created to match the DataType given and the mask to be used. Updates the data types in the order dictionary with the relevant parameter fetched. Not all response structures are required to provide all parameters.
        /// </summary>
        /// <param name="foster">a device foster to be used for getting the request types required for the status values requested. Has to match the one used with the creation of the requests.</param>
        /// <param name="order">A dictionary, providing a collection of devices and their expected DataPro parameter structures, to be updated with the information fetched from the device.</param>
        /// <param name="timeOut">the maximum time for the access</param>
        public void UpdateDeviceParameter(IDeviceFoster foster, IDictionary<IUpdateByIGetValue, Tuple<IDeviceSWInfo, ICollection<RequestTemplate>>> order, long timeOut = 2000)
        {
            if(null == order)
            {
                throw new ArgumentNullException();
            }
            if(!order.Any())
            {
                return;
            }
            try
            {
                // GetStatus sends and waits for every device in a single batch. Only the requests
                // that end with a result update their target, and only for the bits in their own
                // mask.
                var statusToFill = GetStatus(foster, order, timeOut);

                if ((null == statusToFill) || (!statusToFill.Any()))
                {
                    return;
                }

                foreach (var status in statusToFill.Keys)
                {
                    if (null != status.Result)
                    {
                        statusToFill[status].Update(status.Result, status.Mask);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fetches or queries all outstanding results for the requests given. The requests given have to be created to match the DataType given and the mask to be used. Updates the data types in the order dictionary with the relevant parameter fetched. Not all response structures are required to provide all parameters.
        /// </summary>
        /// <param name="foster">a device foster to be used for getting the request types required for the status values requested. Has to match the one used with the creation of the requests.</param>
        /// <param name="order">A dictionary, providing a collection of devices and their expected DataPro parameter structures, to be updated with the information fetched from the device.</param>
        /// <param name="timeOut">maximum time out for execution of status query</param>
        private Dictionary<StatusRequest, IUpdateByIGetValue> GetStatus(IDeviceFoster foster, IDictionary<IUpdateByIGetValue, Tuple<IDeviceSWInfo, ICollection<RequestTemplate>>> order, long timeOut = 2000)
        {
            if (null == order)
            {
                throw new ArgumentNullException();
            }

            try
            {
                Dictionary<StatusRequest, IUpdateByIGetValue> statusToFill = new Dictionary<StatusRequest, IUpdateByIGetValue>();
                foreach(var device in order.Keys)
                {
                    var requests = GetRequests(foster, order[device].Item1, order[device].Item2);
                    if (null != requests)
                    {
                        foreach (var req in requests)
                        {
                            // Requests are keyed by instance, so each request maps back to the
                            // device structure that asked for it.
                            statusToFill[req] = device;
                        }
                    }
                }
                if (statusToFill.Any())
                {
                    // The default minimum and maximum expected times apply here. The
                    // UpdateRequests result is ignored, and unresolved requests stay with a null
                    // Result.
                    UpdateRequests(statusToFill.Keys, timeOut);
                }
                return statusToFill;
            }
            catch
            {
            }
            return null;
        }



        /// <summary>
        /// <para>
        /// Send out and query all status requests as given objects. Only not resolved request, i.e. where the result is given as null. The messages will be transmitted at least for a minExpectedTime time if that value is greater than zero. After the first transmission the StatusBatchHelper waits for the batch request to report end of execution, meaning the no outstanding status request apart from possible re-transmission of not yet finished transmission should be ongoing at this time.
        /// </para>
        /// <para>
        /// The next step is to examine all requests for resolved replies. Any not waiting for a reply are now assigned the actually available result to the mask given.
        /// </para>
        /// <para>
        /// If still not all requests are completed, the procedure is repeated until either all are resolved or the timeOut setting is reached. The function will not return until the maximal time is reached!
        /// </para>
        /// <para>
        /// Asynchronous operation converts this method to an asynchronous method called in a running task. <see cref="UpdateRequests(IEnumerable{StatusRequest}, long, long, long, Object)"/> with the same signature for synchronous calls.
        /// </para>
        /// <para>
        /// Example:
        /// <code>
        /// // define the status requests to be send out
        /// var requests = GetRequests(foster, iGet[0].Item1, iGet[0].Item2);
        /// // start the query task and wait for its execution
        /// var asyncStatus = Batch.UpdateRequestsAsync(requests );
        /// // do something note connected with the task ...
        /// var success =  asyncStatus.GetAwaiter().GetResult();    // wait for task to finish - not crucial, may also be done using polls or call backs      
        /// if (success)
        /// {    }
        /// </code>
        /// </para>
        /// </summary>
        /// <param name="requests">A collection of status requests to be answered</param>
        ///<param name="timeOut">the maximum time to be spent executing this function</param>
        ///<param name="minExpectedTime">a minimum time to be used for an execution. Provides information beyond what the CAN spec defines and consumes time unconditioned.</param>
        ///<param name="maxExpectedTime">the amount of time to await results after the command has been send out before retrials are considered.</param>
        /// <param name="caller">The calling object when synchronization is required</param>
        /// <returns>returns true when all requests are resolved or when the transmission accounts success. If there are not results returned, the process continues until timeOut is reached. If timeOut is not met at least one transmission is initiated. <see cref="UpdateRequests"/> for more infos on the procedures operation.</returns>
        public async Task<bool> UpdateRequestsAsync(IEnumerable<StatusRequest> requests, long timeOut = 2000,  long minExpectedTime = 500, long maxExpectedTime = -1, object caller = null)
        {
            // The same synchronous routine runs on a thread-pool task, so the locking and timeouts
            // are the same as for a direct call.
            return await Task.Run(() => 
            {
                return UpdateRequests(requests, timeOut, minExpectedTime, maxExpectedTime , caller); 
            });
        }

        #region helper to for query preparation and function assignment

        /// <summary>
        /// Select the correct function for the interpretation type to allow the queries of this helper class
        /// </summary>
        /// <param name="interType">Interperation type of interest</param>
        /// <returns>return the function to query related request from the spec</returns>
        private Action<StatusRequest> GetQueryAction(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.DPM_APP_STATUS_INFO:
                case InterpretationTypes.DPM_APP_STATUS_INFO_V2:
                    return QueryResultByAttributes;
                case InterpretationTypes.TRK_STATUS_INFO:
                case InterpretationTypes.TRK_STATUS_INFO_V2:
                    return QueryTRKVersion;
                case InterpretationTypes.SPLINE_INFO_DATA:
                case InterpretationTypes.SPLINE_INFO_DATA_V2:
                case InterpretationTypes.TRACKING_EXTERNAL_SLOT_OCC:
                    return QuerySplineInfoData;
                case InterpretationTypes.POLYGON_STATUS_INFO:
                case InterpretationTypes.POLYGON_APPL_STATUS_INFO:
                case InterpretationTypes.MOD_DELAY_COMP:
                case InterpretationTypes.DYNAMIC_COMP:
                    return QueryPolygonInfoData;
                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO:
                case InterpretationTypes.EVENT_RECORDER_STATUS:
                case InterpretationTypes.PDI_INFO:
                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO_V3:
                    return QueryPDIData;
                case InterpretationTypes.CONFIG:
                case InterpretationTypes.DATA_TM_VERSION_INFO:
                case InterpretationTypes.OPEN_LD_BLOCK_INFO:
                case InterpretationTypes.MOD_DELAY:
                case InterpretationTypes.INTERFACE_CONFIGURATION_V3:
                case InterpretationTypes.TM_STATUS_INFO:
                case InterpretationTypes.OPEN_LD_FAULT_INFO_V4:
                case InterpretationTypes.BLOCKAGE_FAULT_INFO_V3:
                case InterpretationTypes.ANTENNA_CONFIG_INFO:
                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO:
                case InterpretationTypes.TEMPERATURE_INFO:
                case InterpretationTypes.VOLTAGE_INFO:
                case InterpretationTypes.INTERFACE_CONFIGURATION_V4:
                case InterpretationTypes.OPERATION_MODE_INFO:
                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO_V2:
                    return QueryTMIfcInfo;
                case InterpretationTypes.BOOTLOADER_VERSION_INFO_V2:
                case InterpretationTypes.MOD_CONTROL_INFO:
                case InterpretationTypes.BASE_INTERFACE_INFO:
                case InterpretationTypes.USER_INTERFACE_INFO:
                case InterpretationTypes.RADAR_CONTROL_INFO:
                    return QueryResultByAttributesRROnly;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Select the correct function for the interpretation type to receive results of this helper class (based on
        /// status request so far).
        /// </summary>
        /// <param name="interType">Interperation type of interest</param>
        /// <returns>return the function to query related request from the spec</returns>
        private Func<StatusRequest, IStatusResult> GetResultFunction(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.CONFIG:
                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO:
                case InterpretationTypes.EVENT_RECORDER_STATUS:
                case InterpretationTypes.PDI_INFO:
                case InterpretationTypes.DATA_TM_VERSION_INFO:
                case InterpretationTypes.SIGNAL_BLOCKAGE_INFO_V3:
                case InterpretationTypes.OPEN_LD_BLOCK_INFO:
                case InterpretationTypes.MOD_DELAY:
                case InterpretationTypes.INTERFACE_CONFIGURATION_V3:
                case InterpretationTypes.TM_STATUS_INFO:
                case InterpretationTypes.OPEN_LD_FAULT_INFO_V4:
                case InterpretationTypes.BLOCKAGE_FAULT_INFO_V3:
                case InterpretationTypes.ANTENNA_CONFIG_INFO:
                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO:
                case InterpretationTypes.TEMPERATURE_INFO:
                case InterpretationTypes.VOLTAGE_INFO:
                case InterpretationTypes.BOOTLOADER_VERSION_INFO_V2:
                case InterpretationTypes.INTERFACE_CONFIGURATION_V4:
                case InterpretationTypes.MOD_CONTROL_INFO:
                case InterpretationTypes.BASE_INTERFACE_INFO:
                case InterpretationTypes.USER_INTERFACE_INFO:
                case InterpretationTypes.OPERATION_MODE_INFO:
                case InterpretationTypes.RADAR_CONTROL_INFO:
                case InterpretationTypes.DIAGNOSTICS_FAULT_INFO_V2:
                    return GetStatusResultByAttributesRROnly;
                case InterpretationTypes.DPM_APP_STATUS_INFO:
                case InterpretationTypes.DPM_APP_STATUS_INFO_V2:
                    return GetResultAppTMVersion;
                case InterpretationTypes.TRK_STATUS_INFO:
                case InterpretationTypes.TRK_STATUS_INFO_V2:
                    return GetResultTRKVersion;
                case InterpretationTypes.SPLINE_INFO_DATA:
                case InterpretationTypes.SPLINE_INFO_DATA_V2:
                case InterpretationTypes.TRACKING_EXTERNAL_SLOT_OCC:
                    return GetResultSplineInfoData;
                case InterpretationTypes.POLYGON_STATUS_INFO:
                case InterpretationTypes.POLYGON_APPL_STATUS_INFO:
                case InterpretationTypes.MOD_DELAY_COMP:
                case InterpretationTypes.DYNAMIC_COMP:
                    return GetResultPolygonInfoData;
                default:
                    return null;
            }
        }

        /// <summary>
        /// queries the results of all requests not already resolved
        /// </summary>
        /// <param name="requests">A collection of requests to be resolved. May not be null and may not contain duplicates.</param>
        /// <returns>returns true if at least one request is not already queried</returns>
        private bool QueryRequests(IEnumerable<StatusRequest> requests)
        {
            bool repeat = false;
            foreach (var req in requests)
            {
                if(null == req.Result)
                {
                    var action = GetQueryAction(req.InterpretationType);
                    if(null != action)
                    {
                        action(req);


                        // Requests that have been queried are buffered once each, so an incoming
                        // interpreted result can resolve them through HandleResult even when no
                        // handler is attached.
                        lock (bufferLock)
                        {
                            if (!BufferedRequests.Contains(req))
                            {
                                BufferedRequests.Add(req);
                            }
                        }

                        // The flag is raised only for a request that actually had a query action.
                        // Types without an action never cause a batch to be sent.
                        repeat = true;
                    }
                }
            }
            return repeat;
        }

        /// <summary>
        /// Query the result of all queried requests and assign it to the requests given
        /// </summary>
        /// <param name="requests">A collection of requests to be resolved. May not be null and may not contain duplicates.</param>
        /// <returns>returns true if all requests are resolved</returns>
        private bool FetchResults(IEnumerable<StatusRequest> requests)
        {
            bool resolved = true;
            foreach (var req in requests)
            {
                if(null == req.Result)
                {
                    var func = GetResultFunction(req.InterpretationType);
                    // A type without a result function leaves the request unresolved, and it
                    // counts against success until the timeout.
                    req.Result = (null != func) ? func(req) : req.Result;
                    resolved &= (null != req.Result);
                }
            }
            return resolved;
        }
        
        /// <summary>
        /// Query the TRK version via version info or application info messages as required 
        /// </summary>
        /// <param name="sr">The status request to be queried</param>
        private void QueryTRKVersion(StatusRequest sr)
        {
            // RR-family sensors are queried by attributes. Other sensors read one fixed parameter,
            // which is marked optional so that a missing response does not fail the batch.
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(sr);
                return;
            }
            BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 201, 16, 0, ReadWriteModes.ReadOnly /* expected response!!*/); // Trk application version
            BatchHelper.DefineOptionalParameter(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 201, 16);
        }

        /// <summary>
        /// Query the spline info via version info or application info messages as required 
        /// </summary>
        /// <param name="sr">The status request to be queried</param>
        private void QuerySplineInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(sr);
                return;
            }
            BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 100, 0, 0, ReadWriteModes.ReadOnly /* expected response!!*/); // Slot info
            BatchHelper.DefineOptionalParameter(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 100, 0);
        }

        /// <summary>
        /// Query the polygon info via version info or application info messages as required 
        /// </summary>
        /// <param name="sr">The status request to be queried</param>
        private void QueryPolygonInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(sr);
                return;
            }
            BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 70, 0, 0, ReadWriteModes.ReadOnly /* expected response!!*/); // Polygon state info
            BatchHelper.DefineOptionalParameter(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 70, 0);
        }

        /// <summary>
        /// Query the sensor state info via version info or application info UAT messages as required
        /// </summary>
        /// <param name="sr">The status request to be queried</param>
        private void QueryPDIData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(sr);
                return;
            }
            // UMRR_3 uses a UAT request, while every other sensor that is not in the RR family
            // uses a detect-mode request.
            if (UnitType.UMRR_3 == sr.DeviceInfo.UnitType)
            {
                BatchHelper.AddUATToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 260, 37, 3583, false, true);
                BatchHelper.DefineOptionalParameter(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 260, 37);
            }
            else
            {
                int last = 8320; 
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0, 40, last, ReadWriteModes.Detect /* expected response!!*/); // UA_SensorStateInfo
                BatchHelper.DefineOptionalParameter(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0, 40);
            }
        }

        /// <summary>
        /// Query the TM interface info via version info or application info UAT messages as required
        /// </summary>
        /// <param name="sr">The status request to be queried</param>
        private void QueryTMIfcInfo(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(sr);
                return;
            }
            QueryPDIData(sr);
        }
        #endregion
        #region result retrieval

        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>Version parameter fetched</returns>
        private IStatusResult GetResultAppTMVersion(StatusRequest sr)
        {
            if(Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(sr);
            }
            // Outside the RR family, only UMRR_0B is read by attributes. Every other unit type
            // yields null, so such requests never resolve.
            if(sr.DeviceInfo.UnitType == UnitType.UMRR_0B)
            {
                var result = GetStatusResultByAttributes(sr);
                if (null != result)
                {
                    return result;
                }
            }
            return null;
        }

        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>Version parameter fetched</returns>
        private IStatusResult GetResultTRKVersion(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(sr);
            }
            var statusResult = new StatusResult<NamedValues>(sr, new NamedValues());
            var val = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 201, 16);

            if (null == val)
            {
                return null;
            }
            // The received integer holds the version as two decimal digits, so 23 splits into
            // Major 2 and Minor 3. A value of 123 gives Major 12 and Minor 3.
            var major = (val.Value) / 10;
            statusResult.Parameter.SetValue("Major", major);
            statusResult.Parameter.SetValue("Minor", val.Value - major * 10);
            return statusResult;
        }


        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>Spline parameter fetched</returns>
        private IStatusResult GetResultSplineInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(sr);
            }
            var statusResult = new StatusResult<NamedValues>(sr, new NamedValues());
            var val = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 100, 0); // Slot info

            // A missing slot count and any count above 64 are both replaced by 8. Because of this,
            // val is never null when the parameters below are set. Both MaxNumber and
            // NumberOfValidSplines take the same count, since this older response gives only a
            // single number.
            if ((null == val) || (val > 64)) // in old versions values greater 64 where delivered
            {
                val = 8;
            }
            statusResult.Parameter.SetValue("MaxNumber", Convert.ToUInt32(val.Value));
            statusResult.Parameter.SetValue("NumberOfValidSplines", Convert.ToUInt32(val.Value));
            statusResult.Parameter.SetValue("MaxNumberOfCtrlPoints", Convert.ToUInt32(6));
            // This older response gives no status per spline, so every status bit is reported as
            // set, while the control point maximum is fixed at 6.
            statusResult.Parameter.SetValue("Status_0_31", UInt32.MaxValue); // we cannot see individual status; however the nunmber of ctrl points should then be zero so that hopefully the data is not used inctrease.
            return statusResult;
        }

        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>Spline prameter fetched</returns>
        private IStatusResult GetResultPolygonInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(sr);
            }
            var statusResult = new StatusResult<NamedValues>(sr, new NamedValues());
            var val = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 70, 0); // Polygon state info

            if (null != val)
            {
                UInt32 stateValue = 0;
                // The loop runs val times, so val also bounds how far the state word is shifted.
                // Each pass shifts the word by four bits and then ORs in 0xFF, so val = 2 gives
                // 0xFF0 | 0xFF = 0xFFF. A value of 8 or more shifts the early bits past the 32-bit
                // width, and a value of zero or less leaves the word at 0.
                for (int i = 0; i < val; ++i)
                {
                    stateValue <<= 4;
                    stateValue |= 0x000000FF;  // provide backward compatible status values defined
                }
                statusResult.Parameter.SetValue("Status_0_7", stateValue );
                statusResult.Parameter.SetValue("Status_8_15", (UInt32)0);
            }
            statusResult.Parameter.SetValue("Version", (UInt32)0);
            statusResult.Parameter.SetValue("MaxNumber", (UInt32)8);
            statusResult.Parameter.SetValue("MaxNumberOfCtrlPoints", (UInt32)8);

            return statusResult;
        }


        /// <summary>
        /// used for querying status data only for RR sensors; others ar filled with default values or just left as they are
        /// </summary>
        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        private void QueryResultByAttributesRROnly(StatusRequest sr)
        {
            // Sensors outside the RR family are skipped, unless their unit type is the raw value
            // -1, which is still queried by attributes.
            if ((Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType) == false) && (-1 != (int)(sr.DeviceInfo.UnitType)))
            {
                return;
            }
            QueryResultByAttributes(sr);
        }


        /// <summary>
        /// Send out and query all status requests defined by the request object given
        /// </summary>
        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        private void QueryResultByAttributes(StatusRequest sr)
        {
            QueryResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.InterfaceID, sr.DefinedForVersion, sr.Mask, BatchInstruction.GetInstructions(sr.RequestType));
        }


        /// <summary>
        /// Send out and query all status requests as defined by the given attribute settings
        /// </summary>
        /// <param name="deviceInfo">the device information of the sensor to be queried</param>
        ///<param name="interType">the interpretation type of the message to be sent out</param>
        ///<param name="ifcID">the interface to be queried with the message to be sent out</param>
        ///<param name="forVersion">the interface version to be used for the instructions</param>
        /// <param name="mask">the mask for requests, only masked parameter will be requested. 0 will allow no request at all.</param>
        ///<param name="parameter">the instruction list to be applied for this interpretation</param>
        private void QueryResultByAttributes(IDeviceSWInfo deviceInfo, InterpretationTypes interType, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ifcID, int forVersion, ulong mask, List<BatchInstruction> parameter)
        {
            // A zero mask sends nothing, so no device batch is added.
            if(0ul == mask)         // for no mask, we need not actually send out the command enqueued.
            {
                return;
            }
            var batch = new DeviceBatch(deviceInfo);
            foreach (var param in parameter)
            {
                // The bit tested is the instruction's parameter number. Parameters at 64 or above
                // rely on how IsBitSet handles them.
                if (mask.IsBitSet(param.Parameter))
                {
                    batch.AddUATEntry(param.Section, param.Parameter, param.EmptyValue, MessageType.Status, (UInt16)0, (UInt16)0, true);
                }
            }
            BatchHelper.AddDeviceBatch(batch);
        }


        /// <summary>
        /// used for getting results of status data only for RR sensors; others are fetched with default values or reject the request in case 
        /// </summary>
        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>status result fetched</returns>
        private IStatusResult GetStatusResultByAttributesRROnly(StatusRequest sr)
        {
            // The same rule as in the query applies here. A sensor that is skipped never gets a
            // result.
            if ((Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType) == false) && (-1 != (int)(sr.DeviceInfo.UnitType)))
            {
                return null;
            }
            return GetStatusResultByAttributes(sr);
        }

        /// <summary>
        /// Retrieves a status result using the data types to parse responses
        /// </summary>
        /// <param name="sr">The status request, determining of the retrieval to be performed</param>
        /// <returns>returns the parsed result</returns>
        private IStatusResult GetStatusResultByAttributes(StatusRequest sr)
        {
            if (null == sr?.RequestType)
            {
                return null;
            }

            // If the request type does not implement IDeviceStatus, dest becomes null and the call
            // after it fails on source.GetType().
            SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus dest = Activator.CreateInstance(sr.RequestType) as SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus;
            
            return GetStatusResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.InterfaceID, sr.DefinedForVersion, sr.Mask, dest, BatchInstruction.GetInstructions(dest));
        }

        /// <summary>
        /// Retrieves a status result using the data types to parse responses
        /// </summary>
        /// <param name="deviceInfo">the device information of the sensor to be queried</param>
        ///<param name="interType">the interpretation type of the message to be sent out</param>
        ///<param name="ifcID">the interface to be queried with the message to be sent out</param>
        ///<param name="forVersion">the interface version to be used for the instructions</param>
        /// <param name="mask">the mask for requests, only masked parameter will be requested. 0 will allow no request at all.</param>
        /// <param name="source">A status result template matching the device and interpretation type required</param>
        ///<param name="parameter">the instruction list to be applied for this interpretation</param>
        /// <returns>returns the parsed result</returns>
        private IStatusResult GetStatusResultByAttributes(IDeviceSWInfo deviceInfo, InterpretationTypes interType, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID ifcID, int forVersion, ulong mask, SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus source, List<BatchInstruction> parameter)
        {
            var result = new StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>(deviceInfo, interType, source.GetType(), ifcID, forVersion, source);
            foreach (var param in parameter)
            {
                if (mask.IsBitSet(param.Parameter))
                {
                    object value = null;
                    // Parameters that were not received are left unset, so a result is still
                    // returned and counts as resolved even when it is only partly filled.
                    if (BatchHelper.GetReceivedUATParameterValue(deviceInfo.BusNr, deviceInfo.DeviceID, param.Section, param.Parameter, ref value, 0, 0, deviceInfo, forVersion, ifcID))
                    {
                        result.Parameter.SetValue(param.Name, value);
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
