/*
 * Control messages that travel with UDS requests. Each class implements ISFCommandUDSControl and
 * returns a fixed SFCommandUDSControlSwitch value from its Type getter, so a receiver can branch
 * on Type and then cast to the matching class. Timeout, Cancel and ResponsePending hold both an
 * IUDSRequest and an ISFCommandUDSRequest, the progress messages hold only the latter, and the two
 * settings messages hold an SFCommandUDSControlSettings object. Timeout, Cancel, ResponsePending
 * and SetSettings fix their payload in the constructor through private setters. Progress, Message
 * and GetSettings have public setters, so their values can be filled in after construction.
 */
using SmartFrame.Basic.Protocol.DoCAN;
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Reports that a request ran out of time; the constructor stores both references as given,
    /// without checking either for null.
    /// </summary>
    public class SFCommandUDSControlTimeout : ISFCommandUDSControl
    {
        public IUDSRequest Request { get; private set; }
        public ISFCommandUDSRequest SFRequest { get; private set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.Timeout; }
        }

        public SFCommandUDSControlTimeout(IUDSRequest request, ISFCommandUDSRequest sfRequest)
        {
            Request = request;
            SFRequest = sfRequest;
        }
    }
    public class SFCommandUDSControlProgress : ISFCommandUDSControl
    {
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.Progress; }
        }

        /// <summary>
        /// No range is enforced here; the parameterless constructor starts it at 0 with no request.
        /// </summary>
        public Int32 Progress { get; set; }

        public ISFCommandUDSRequest Request { get; set; }

        /// <summary>
        /// Chains through the one-argument constructor to the full constructor, so every
        /// construction path ends up assigning both properties.
        /// </summary>
        public SFCommandUDSControlProgress() : this(0, null)
        {
        }

        public SFCommandUDSControlProgress(Int32 progress) : this(progress, null)
        {
        }

        public SFCommandUDSControlProgress(Int32 progress, ISFCommandUDSRequest request)
        {
            Progress = progress;
            Request = request;
        }
    }

    /// <summary>
    /// Adds block counters to the progress value; the three numbers are stored independently, and
    /// Progress is not derived from CurrentBlock and TotalBlockCount.
    /// </summary>
    public class SFCommandUDSControlDownloadProgress : SFCommandUDSControlProgress
    {
        public int CurrentBlock { get; set; } /* The current block that is being downloaded */
        public int TotalBlockCount { get; set; } /* Number of blocks that shall be downloaded */

        /// <summary>
        /// The base chain sets Progress to 0 and Request to null, and both block counters keep
        /// their default of 0.
        /// </summary>
        public SFCommandUDSControlDownloadProgress() : base()
        {
        }

        /// <summary>
        /// For example, (40, 4, 10, request) stores Progress 40, CurrentBlock 4 and TotalBlockCount
        /// 10 exactly as passed, even if they disagree with each other.
        /// </summary>
        public SFCommandUDSControlDownloadProgress(int progress, int current, int total, ISFCommandUDSRequest request): base(progress, request)
        {
            CurrentBlock = current;
            TotalBlockCount = total;
        }
    }
    public class SFCommandUDSControlCancel : ISFCommandUDSControl
    {
        public IUDSRequest Request { get; private set; }
        public ISFCommandUDSRequest SFRequest { get; private set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.Cancel; }
        }

        /// <summary>
        /// Asks to cancel the request that is waiting; either request may be null.
        /// </summary>
        public SFCommandUDSControlCancel(IUDSRequest request, ISFCommandUDSRequest sfRequest)
        {
            Request = request;
            SFRequest = sfRequest;
        }
    }

    public class SFCommandUDSControlResponsePending : ISFCommandUDSControl
    {
        public IUDSRequest Request { get; private set; }
        public ISFCommandUDSRequest SFRequest { get; private set; }
        public INegativeResponse NegativeResponse { get; private set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.ResponsePending; }
        }

        /// <summary>
        /// Reports the 0x78 reply that keeps the request waiting.
        /// </summary>
        public SFCommandUDSControlResponsePending(IUDSRequest request, ISFCommandUDSRequest sfRequest, INegativeResponse negativeResponse)
        {
            Request = request;
            SFRequest = sfRequest;
            NegativeResponse = negativeResponse;
        }
    }

    /// <summary>
    /// Carries free text for the receiver; the text can be replaced after construction through the
    /// public setter.
    /// </summary>
    public class SFCommandUDSControlMessage : ISFCommandUDSControl
    {
        public string Message { get; set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.Message; }
        }

        public SFCommandUDSControlMessage(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// The UDS settings of a channel: which implementation answers, its timing and the CAN
    /// identifiers of the addresses.
    /// </summary>
    [Serializable]
    public class SFCommandUDSControlSettings
    {
        public UDSImplementations Implementation { get; set; }
        /// <summary>
        /// Initialized on construction so a new settings object never starts with null timing.
        /// </summary>
        public TimingParameters UDSTiming { get; set; } = new TimingParameters();
        /// <summary>
        /// The initial mapping list comes from Helper.CreateDefaultCANIdentMapping each time an
        /// instance is created, and callers can replace it through the setter.
        /// </summary>
        public List<CANIdentMapping> CANIdentMapping { get; set; } = Helper.CreateDefaultCANIdentMapping();
    }

    /// <summary>
    /// Asks for the current settings; the receiver fills in Settings.
    /// </summary>
    public class SFCommandUDSControlGetSettings : ISFCommandUDSControl
    {
        /// <summary>
        /// Starts as null until the receiver assigns it.
        /// </summary>
        public SFCommandUDSControlSettings Settings { get; set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.GetSettings; }
        }
    }

    public class SFCommandUDSControlSetSettings : ISFCommandUDSControl
    {
        public SFCommandUDSControlSettings Settings { get; private set; }
        public SFCommandUDSControlSwitch Type
        {
            get { return SFCommandUDSControlSwitch.SetSettings; }
        }

        /// <summary>
        /// Keeps the settings by reference, so later changes to that object are visible through
        /// this message.
        /// </summary>
        public SFCommandUDSControlSetSettings(SFCommandUDSControlSettings settings)
        {
            Settings = settings;
        }
    }
}
