/*
 * Regroups radar detection blocks into cycles and re-emits each cycle on one output as a start
 * marker, the sensor blocks, the laboratory-data blocks and an end marker. The input event handler
 * only clones sensor blocks into a bounded pending queue. A background worker is started on new
 * data while monitoring or recording. It drains that queue one block at a time under the shared
 * lock, checks for a timing gap, sorts the block into per-sensor open cycles and flushes each
 * cycle that is complete. Commands for a PTU, a Doppler generator or GPS become laboratory-data
 * items, kept by selector bit and offered to every flushed cycle.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.ComponentModel;

using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.DataPro;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Manager;
using SmartFrame.App.IO;

using SmartFrame.Generic;

using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Generic.Interfaces;

namespace SmartFrame.Modules.DataPro.DataSync
{
	public class DataPro_DataSync : IOModule, IDataProcessor
	{
		/// <summary>
		/// Source of detection blocks. The event handler keeps only clones of sensor blocks, so the
		/// worker never holds the delivered instance.
		/// </summary>
		private DetectionInputSink umrrDataInput = new DetectionInputSink();
		/// <summary>
		/// Single output for cycle markers, merged sensor blocks and laboratory-data blocks, in
		/// cycle order.
		/// </summary>
		private TDataSource<DETECTION_INPUT> umrrDataOutput = new TDataSource<DETECTION_INPUT>();
		private TDataSink<SFCommand> commandInput = new TDataSink<SFCommand>();

		/// <summary>
		/// Supplies host timestamps and the host clock frequency used for laboratory data and
		/// end-of-cycle markers.
		/// </summary>
		private RealTimeIO timingHelper = new RealTimeIO();
		/// <summary>
		/// Guards every collection and cycle field below; taken by both event handlers, the worker
		/// loop and Dispose.
		/// </summary>
		private object backLock = new object();

		private BackgroundWorker backgroundworker = new BackgroundWorker();

		/// <summary>
		/// Latest laboratory-data item per selector bit; a new command for the same selector
		/// replaces the item.
		/// </summary>
		private Dictionary<UInt32, LabDataBase> laboratoryData = new Dictionary<UInt32, LabDataBase>();
		/// <summary>
		/// Merge state per sensor selector, created from the first sensor block seen for that
		/// selector.
		/// </summary>
		private Dictionary<UInt32, SensorData> SensorsToMerge = new Dictionary<UInt32, SensorData>();
		/// <summary>
		/// Cycles already built and waiting behind currentCycle; more than six waiting forces
		/// currentCycle to be flushed.
		/// </summary>
		private Queue<CycleItem> CyclesToSend = new Queue<CycleItem>();
		/// <summary>
		/// Pending clones from the input handler, consumed one per worker pass and capped below
		/// MaxNbOfPendingBuffer.
		/// </summary>
		private Queue<DETECTION_INPUT> DataBlocksToSend = new Queue<DETECTION_INPUT>();

		/// <summary>
		/// Cycle being filled; null means the next sensor block or command starts a new cycle.
		/// </summary>
		private CycleItem currentCycle = null;

		/// <summary>
		/// lastTimeStamp is the largest timestamp of any emitted block. firstTimeStampFreq stays 0
		/// until a block with frequency of at least 1000 is sent, and while it is 0 the gap timeout
		/// is skipped.
		/// </summary>
		private long lastTimeStamp = 0, firstTimeStampFreq = 0;

		private DataSyncSettings settings;

		public override object Settings
		{
			get { return settings; }
			// Moves the PropertyChanged subscription from the old settings object to the new one;
			// a value of another type makes the cast throw InvalidCastException.
			set
			{
				if (settings != null)
				{
					settings.PropertyChanged -= new PropertyChangedEventHandler(settings_PropertyChanged);
				}
				settings = (DataSyncSettings)value;
				if (settings != null)
				{
					settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);
				}
			}
		}

		/// <summary>
		/// Stops the worker first, waiting at most 500 ms, so Reset under backLock runs after the
		/// loop has left or the wait has timed out; then detaches both input handlers and the
		/// settings.
		/// </summary>
		public override void Dispose()
		{
			backgroundworker.CancelAsync();
			HMIUtil.BlockingWaitFor(() => { return !backgroundworker.IsBusy; }, 500);

			lock (backLock)
			{
				Reset();
			}

			if (umrrDataInput != null) { umrrDataInput.GotNewDataEvent -= umrrDataInput_GotNewDataEvent; }
			if (commandInput != null) { commandInput.GotNewDataEvent -= CommandInput_GotNewDataEvent; }

			if (settings != null)
			{
				settings.PropertyChanged -= new PropertyChangedEventHandler(settings_PropertyChanged);
				settings.disposeSettings();
				settings = null;
			}
		}

		private const int MaxNbOfPendingBuffer = 100;

		/// <summary>
		/// Clears all merge state and the timing baseline; callers hold backLock, and queued blocks
		/// are dropped without being sent.
		/// </summary>
		private void Reset()
		{
			lastTimeStamp = 0; firstTimeStampFreq = 0;
			laboratoryData.Clear();
			SensorsToMerge.Clear(); CyclesToSend.Clear(); DataBlocksToSend.Clear();
			currentCycle = null;
		}

		/// <summary>
		/// Wires the three interfaces and the worker. DoWork is attached only here, so
		/// EnsureWorkerRunning does work only after this has run.
		/// </summary>
		public override void CreateDataInterfaces()
		{
			this.umrrDataInput.module = this.module;
			this.dataInterfaces.Add(this.umrrDataInput);
			this.umrrDataInput.MaxBufferSize = 0; // important, do not buffer!!
			this.umrrDataInput.MaxNrDataSources = 5;
			this.umrrDataInput.GotNewDataEvent += new NewDataEventHandler(umrrDataInput_GotNewDataEvent);

			umrrDataOutput.module = module;
			this.dataInterfaces.Add(umrrDataOutput);
			umrrDataOutput.MaxBufferSize = 1000;

			this.dataInterfaces.Add(this.commandInput);
			commandInput.MaxNrDataSources = 5;
			commandInput.GotNewDataEvent += new NewDataEventHandler(CommandInput_GotNewDataEvent);

			backgroundworker.DoWork += new System.ComponentModel.DoWorkEventHandler(Backgroundworker_DoWork);
			backgroundworker.WorkerSupportsCancellation = true;
		}

		protected override void CreateMenuItemList()
		{
			tsmiList = new List<System.Windows.Forms.ToolStripMenuItem>();
		}

		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Shared state of one laboratory-data source: its selector bit, the command timestamp and
		/// clock frequency, and the block built for cycles (di), which SendPendingData sends
		/// whenever it is non-null.
		/// </summary>
		private class LabDataBase
		{
			/// <summary>
			/// Number of counted cycles a status-0 block is kept before Update switches the status
			/// to 1.
			/// </summary>
			public const int invalidCyclesAfterChange = 5;
			public int deviceID;
			public UInt32 selector;
			public Int64 dataTimeStamp, dataFrequency;
			public DETECTION_INPUT di;
			/// <summary>
			/// Counts cycles in which an existing block was reused or a status-0 block was built.
			/// </summary>
			public int changeCounter;

			/// <summary>
			/// Maps device IDs 0 to 3 onto one bit starting at shift; for the PTU (shift 12) ID 2
			/// gives 1 &lt;&lt; 14 = 0x4000. Any ID above 3 gives 0.
			/// </summary>
			public UInt32 ID2Selector(int id)
			{
				if (id <= 3) return Convert.ToUInt32(1 << (id + shift));
				return 0;
			}

			/// <summary>
			/// Inverse of ID2Selector over bits 8 to 15: with shift 12, 0x4000 masks to 0x4000,
			/// shifts to 4 and returns 2; any other pattern returns -1.
			/// </summary>
			public int Selector2ID(UInt32 sel)
			{
				switch (((sel & 0xff00) >> shift))
				{
					case 1: return 0;
					case 2: return 1;
					case 4: return 2;
					case 8: return 3;
					default: return -1;
				}
			}

			protected LabDataBase(int id, Int64 ts, Int64 tf)
			{
				deviceID = id; dataTimeStamp = ts; dataFrequency = tf;
			}

			protected virtual int shift { get; }
			public virtual void Update(CycleItem ci) { }

			/// <summary>
			/// XOR of all 16-bit words. Callers zero u16_checksum first, so the checksum field adds
			/// nothing; words 0x0001 and 0x0003 give 0x0002.
			/// </summary>
			protected static UInt16 CreateCheckSum(UInt16[] data)
			{
				UInt16 retval = 0;
				for (int i = 0; (i < data.Length); i++) { retval ^= data[i]; }
				return retval;
			}

		}
		/// <summary>
		/// Keeps the values from the latest command (New) and from the previously emitted block
		/// (Last) so Update can detect a change.
		/// </summary>
		private class LabData<T> : LabDataBase
		{
			public T New;
			public T Last;

			protected LabData(int id, T d, Int64 ts, Int64 tf) : base(id, ts, tf) { New = d; }
			/// <summary>
			/// Marshals the current New to unmanaged memory and returns its bytes as 16-bit words,
			/// rounded up; for example, 10 bytes give 5 words. Each read reflects New at that
			/// moment, so reading it again after setting the checksum yields a block that carries
			/// the checksum.
			/// </summary>
			protected ushort[] diData
			{
				get
				{
					int nbBytes = Marshal.SizeOf<T>(New);
					short[] shortData = new short[(nbBytes + 1) / 2];
					IntPtr ptr = Marshal.AllocHGlobal(nbBytes);
					Marshal.StructureToPtr(New, ptr, true);
					Marshal.Copy(ptr, shortData, 0, (nbBytes + 1) / 2);
					Marshal.FreeHGlobal(ptr);
					ushort[] retval = new ushort[(nbBytes + 1) / 2];
					for (int i = 0; (i < shortData.Length); i++) { retval[i] = (ushort)shortData[i]; }
					return retval;
				}
			}
		}

		/// <summary>
		/// Laboratory data built from a PTU command; selector bits 12 to 15.
		/// </summary>
		private class LabDataPTU : LabData<PC_LABDATA_PTU>
		{
			protected override int shift => 12;
			private LabDataPTU(int id, PC_LABDATA_PTU d, Int64 ts, Int64 tf) : base(id, d, ts, tf) { selector = ID2Selector(deviceID); }

			/// <summary>
			/// Returns null unless the parameters are, in order, an Int32 device ID, a Boolean
			/// status, a type string and four floats (two data values, then two offsets); the third
			/// element of each array stays 0. "PTU48" sets i16_ptuType to 1, and any other string
			/// sets it to 0.
			/// </summary>
			public static LabDataPTU Create(List<Object> Parameters, Int64 hosttime, Int64 refFrequency)
			{
				if ((Parameters.Count < 7)
					|| (!(Parameters[0] is Int32))
					|| (!(Parameters[1] is Boolean))
					|| (!(Parameters[2] is String))
					|| (!(Parameters[3] is float))
					|| (!(Parameters[4] is float))
					|| (!(Parameters[5] is float))
					|| (!(Parameters[6] is float))
					) { return null; }

				PC_LABDATA_PTU data = new PC_LABDATA_PTU();
				if (data.af32_data == null) data.af32_data = new float[3];
				if (data.af32_offset == null) data.af32_offset = new float[3];
				data.af32_data[0] = (float)Parameters[3];
				data.af32_data[1] = (float)Parameters[4];
				data.af32_offset[0] = (float)Parameters[5];
				data.af32_offset[1] = (float)Parameters[6];
				data.i16_blockVersion = 1;
				data.u16_checksum = 0;
				data.i16_dataSetType = 0;
				data.i16_ptuType = Convert.ToInt16(("PTU48".Equals(Parameters[2] as String) == true) ? 1 : 0);
				data.i16_status = Convert.ToInt16(((Boolean)Parameters[1] == true) ? 1 : 0);
				data.i64_timestampLastCommand = hosttime;
				return new LabDataPTU((int)Parameters[0], data, hosttime, refFrequency);
			}

			/// <summary>
			/// Builds the block for a cycle or reuses one from an earlier cycle. Trace for a change
			/// while status is 1: cycle 1 builds a block with status 0 and drops it via
			/// toggleDataReady. Cycle 2 builds a status-0 block (counter 1) that is sent, and
			/// cycles 3 to 6 resend it (counter 2 to 5). Cycle 7 reaches 6, sets status 1 and sends
			/// nothing. Cycle 8 builds a status-1 block that is resent from then on.
			/// </summary>
			public override void Update(CycleItem ci)
			{
				bool toggleDataReady = false;
				// A reused block keeps the timestamp of the cycle it was built for.
				if (di != null)
				{
					changeCounter++;
				}
				else
				{
					di = new DETECTION_INPUT();
					di.s_datablock_descriptor.timestamp_value = ci.cycleTimeStamp;
					di.s_datablock_descriptor.timestamp_frequency = ci.cycleTFrequency;
					di.s_datablock_descriptor.blocksize = (uint)Marshal.SizeOf<PC_LABDATA_PTU>(New);
					di.s_datablock_descriptor.sensorID = selector;

					// Changed LabData?
					bool LabDataChanged = false;
					// A Last without arrays, meaning nothing was emitted yet, counts as changed.
					if ((Last.af32_data == null) || (Last.af32_offset == null))
					{
						LabDataChanged = true;
					}
					else
					{
						// Compared element by element with a tolerance of 0.001; Last's arrays
						// must be at least as long as New's.
						for (int i = 0; (i < New.af32_data.Length); i++) { if (Math.Abs(New.af32_data[i] - Last.af32_data[i]) > 0.001) { LabDataChanged = true; } }
						for (int i = 0; (i < New.af32_offset.Length); i++) { if (Math.Abs(New.af32_offset[i] - Last.af32_offset[i]) > 0.001) { LabDataChanged = true; } }
					}

					if (New.i16_status == 0) { changeCounter++; } //invalid LabData (e.g. PTU not connected) + LabData is not valid anymore

					// Status 1 plus a change is reported as status 0 in the block, and New keeps
					// that 0 for the following cycles.
					if ((New.i16_status == 1) & LabDataChanged)
					{
						New.i16_status = 0;
						toggleDataReady = true;
					}

					// update CRC of LabData
					New.u16_checksum = 0;
					New.u16_checksum = LabDataBase.CreateCheckSum(diData);

					// update POSHMI_DETECTIONINPUT data
					di.u16_datablock = diData;
					di.CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.DataFinishedSuccess;
					// Becomes the comparison base for the next built block and is copied into any
					// replacing item by CommandInput_GotNewDataEvent.
					Last = New;
				}

				// A status-0 source, whether from the command or from the change toggle, is
				// switched to status 1 after more than invalidCyclesAfterChange counted cycles,
				// and no block goes out in that cycle.
				if ((changeCounter > invalidCyclesAfterChange) && (New.i16_status == 0))
				{
					New.i16_status = 1;
					di = null;
					changeCounter = 0;
					return;
				}

				// does data need to be provided once?
				if (toggleDataReady) { di = null; }
			}
		}

		/// <summary>
		/// Same change and status handling as LabDataPTU, for Doppler-generator data; selector bits
		/// 16 to 19.
		/// </summary>
		private class LabDataDG : LabData<PC_LABDATA_DOPPLERGENERATOR_T>
		{
			protected override int shift => 16;
			private LabDataDG(int id, PC_LABDATA_DOPPLERGENERATOR_T d, Int64 ts, Int64 tf) : base(id, d, ts, tf) { selector = ID2Selector(deviceID); }

			/// <summary>
			/// Returns null unless the parameters are an Int32 ID, a Boolean status, a string (not
			/// read), an int count, a float array and a float frequency. The count is clamped to
			/// the array length and to 32: a count of 40 with 20 values copies 20, and unused
			/// entries stay 0.
			/// </summary>
			public static LabDataDG Create(List<Object> Parameters, Int64 hosttime, Int64 refFrequency)
			{
				if ((Parameters.Count < 6)
					|| (!(Parameters[0] is Int32))
					|| (!(Parameters[1] is Boolean))
					|| (!(Parameters[2] is String))
					|| (!(Parameters[3] is int))
					|| (!(Parameters[4] is float[]))
					|| (!(Parameters[5] is float))
					)
				{ return null; }

				PC_LABDATA_DOPPLERGENERATOR_T data = new PC_LABDATA_DOPPLERGENERATOR_T();
				if (data.af32_attenuation == null) data.af32_attenuation = new float[32];
				data.i16_blockVersion = 1;
				data.u16_checksum = 0;
				data.i16_status = Convert.ToInt16(((Boolean)Parameters[1] == true) ? 1 : 0);
				data.i64_hosttimestamp = hosttime;
				int length = (int)Parameters[3];
				float[] values = Parameters[4] as float[];
				if (values.Length < length) { length = values.Length; }
				if (32 < length) { length = 32; }
				data.f64_dopplerfrequenz = (float)Parameters[5];
				for (int i = 0; (i < length); i++) { data.af32_attenuation[i] = values[i]; }
				return new LabDataDG((int)Parameters[0], data, hosttime, refFrequency);
			}

			public override void Update(CycleItem ci)
			{
				bool toggleDataReady = false;
				if (di != null)
				{
					changeCounter++;
				}
				else
				{
					di = new DETECTION_INPUT();
					di.s_datablock_descriptor.timestamp_value = ci.cycleTimeStamp;
					di.s_datablock_descriptor.timestamp_frequency = ci.cycleTFrequency;
					di.s_datablock_descriptor.blocksize = (uint)Marshal.SizeOf<PC_LABDATA_DOPPLERGENERATOR_T>(New);
					di.s_datablock_descriptor.sensorID = selector;

					// Changed LabData?
					bool LabDataChanged = false;
					if (Last.af32_attenuation == null)
					{
						LabDataChanged = true;
					}
					else
					{
						for (int i = 0; (i < New.af32_attenuation.Length); i++) { if (Math.Abs(New.af32_attenuation[i] - Last.af32_attenuation[i]) > 0.001) { LabDataChanged = true; } }
					}

					// The frequency is compared too, so a frequency change alone also toggles the
					// status.
					if (Math.Abs(New.f64_dopplerfrequenz - Last.f64_dopplerfrequenz) > 0.001) { LabDataChanged = true; }

					if (New.i16_status == 0) { changeCounter++; } //invalid LabData (e.g. PTU not connected) + LabData is not valid anymore

					if ((New.i16_status == 1) & LabDataChanged)
					{
						New.i16_status = 0;
						toggleDataReady = true;
					}

					// update CRC of LabData
					New.u16_checksum = 0;
					New.u16_checksum = LabDataBase.CreateCheckSum(diData);

					// update POSHMI_DETECTIONINPUT data
					di.u16_datablock = diData;
					di.CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.DataFinishedSuccess;
					Last = New;
				}

				if ((changeCounter > invalidCyclesAfterChange) && (New.i16_status == 0))
				{
					New.i16_status = 1;
					di = null;
					changeCounter = 0;
					return;
				}

				// does data need to be provided once?
				if (toggleDataReady) { di = null; }
			}
		}

		/// <summary>
		/// GPS data, always under device ID 0 and therefore selector 1 &lt;&lt; 9 = 0x200; the ID
		/// passed to the constructor is ignored.
		/// </summary>
		private class LabDataGPS : LabData<PC_DATA_GPS_T>
		{
			protected override int shift => 9;
			private LabDataGPS(int id, PC_DATA_GPS_T d, Int64 ts, Int64 tf) : base(id, d, ts, tf) { selector = ID2Selector(0); }

			/// <summary>
			/// Returns null unless the first parameter is an Int16 equal to 1 and the second a
			/// PC_DATA_GPS_T, so any other first value leaves the stored GPS item unchanged.
			/// </summary>
			public static LabDataGPS Create(List<Object> Parameters, Int64 hosttime, Int64 refFrequency)
			{
				if ((Parameters.Count < 2)
					|| (!(Parameters[0] is Int16)) // this avoids casting exceptions
					|| (((Int16)Parameters[0]) != 1) // this enables on-demand activation of CCG
					|| (!(Parameters[1] is PC_DATA_GPS_T))) { return null; }

				PC_DATA_GPS_T data = (PC_DATA_GPS_T)Parameters[1];
				return new LabDataGPS(0, data, hosttime, refFrequency);
			}

			/// <summary>
			/// Rebuilds the block on every cycle with no change tracking, so the latest GPS data
			/// goes out with each flushed cycle.
			/// </summary>
			public override void Update(CycleItem ci)
			{
				di = new DETECTION_INPUT();
				di.s_datablock_descriptor.timestamp_value = ci.cycleTimeStamp;
				di.s_datablock_descriptor.timestamp_frequency = ci.cycleTFrequency;
				di.s_datablock_descriptor.blocksize = (uint)Marshal.SizeOf<PC_DATA_GPS_T>(New);
				di.s_datablock_descriptor.sensorID = selector;

				// update CRC of LabData
				New.u16_checksum = 0;
				New.u16_checksum = LabDataBase.CreateCheckSum(diData);

				// update POSHMI_DETECTIONINPUT data
				di.u16_datablock = diData;
				di.CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.DataFinishedSuccess;
				Last = New;
			}
		}

		/// <summary>
		/// One output cycle: the selector bits of all sources in it, its blocks in send order, and
		/// the timestamp used for its start marker.
		/// </summary>
		private class CycleItem
		{
			/// <summary>
			/// Bitwise OR of the selectors in the cycle; SendPendingData adds the keys of
			/// laboratory items that have a block.
			/// </summary>
			public UInt32 currentSelector; //0x0 = NO SensorID
			/// <summary>
			/// Set once the cycle may be flushed: by a later frame, by the gap timeout, or by more
			/// than six cycles queued behind it.
			/// </summary>
			public bool complete = false;

			public List<DETECTION_INPUT> BlocksToSend = new List<DETECTION_INPUT>();

			private UInt64 _currentFrameCount = 0;

			public void Free()
			{
				foreach (DETECTION_INPUT di in BlocksToSend)
				{
					di?.Unlock();
				}
				BlocksToSend.Clear();
			}

			/// <summary>
			/// Returns null for start or end markers and for invalid descriptors; otherwise the
			/// cycle takes the block's selector and timestamp.
			/// </summary>
			public static CycleItem Create(_DATABLOCK_DESCRIPTOR descriptor)
			{
				if (BlockDescriptor.IsEndCycleBlock(descriptor) || BlockDescriptor.IsStartCycleBlock(descriptor) || !BlockDescriptor.IsValidBlockDescriptor(descriptor))
					return null;

				return new CycleItem()
				{
					currentSelector = BlockDescriptor.GetSelector(descriptor),
					cycleTimeStamp = descriptor.timestamp_value,
					cycleTFrequency = descriptor.timestamp_frequency
				};
			}

			/// <summary>
			/// Cycle holding only laboratory data, timestamped with the command's host time.
			/// </summary>
			public static CycleItem Create(LabDataBase labData)
			{
				return new CycleItem()
				{
					currentSelector = labData.selector,
					cycleTimeStamp = labData.dataTimeStamp,
					cycleTFrequency = labData.dataFrequency
				};
			}

			/// <summary>
			/// Frame counter of the first block, computed once. 0 counts as not yet computed, so an
			/// empty cycle or a first frame of 0 is evaluated again on each read.
			/// </summary>
			public UInt64 currentFrameCount
			{
				get
				{
					if (_currentFrameCount == 0)
					{
						_currentFrameCount = (BlocksToSend.Count > 0) ? BlockDescriptor.getFrameCounter(BlocksToSend[0].u16_datablock) : 0;
					}
					return _currentFrameCount;
				}
			}

			public Int64 cycleTimeStamp = -1;
			public Int64 cycleTFrequency = -1;
		}

		/// <summary>
		/// Merge state of one sensor: the cycles it still has open, oldest first, and the last
		/// frame counter seen.
		/// </summary>
		private class SensorData
		{
			public UInt32 SensorID;

			public UInt32 refSelector;

			public List<CycleItem> openCycles = new List<CycleItem>();

			public UInt64 currentFrame = 0;
			public bool isMultiBlock = false;
			private string debugModule;

			/// <summary>
			/// Returns null unless the block is a sensor block with at least four data words;
			/// module-port blocks also seed currentFrame from their frame counter.
			/// </summary>
			public static SensorData Create(DETECTION_INPUT di)
			{
				if ((!BlockDescriptor.IsSensorBlock(di.s_datablock_descriptor))
					|| (4 > di.u16_datablock.Length))
					return null;

				SensorData retval = new SensorData();
				retval.SensorID = BlockDescriptor.GetSensorID(di.s_datablock_descriptor);
				retval.refSelector = BlockDescriptor.GetSelector(di.s_datablock_descriptor);
				retval.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
				if (retval.isMultiBlock)
				{
					retval.currentFrame = BlockDescriptor.getFrameCounter(di.u16_datablock);
				}
				return retval;
			}

			/// <summary>
			/// Places a block of a sensor that already has open cycles. A module-port block uses
			/// its own frame counter, and any other block uses currentFrame + 1. The block joins a
			/// matching open cycle only when the sensor is multi-block, the block is module-port
			/// and its frame equals currentFrame; with currentFrame 7, a frame-7 block joins the
			/// frame-7 cycle. A match failing that test is only marked complete. Otherwise the
			/// block starts a new cycle that is returned for queueing, or the block is unlocked and
			/// dropped if its descriptor is rejected.
			/// </summary>
			public CycleItem AddDataBlock(DETECTION_INPUT di)
			{
				if (debugModule == null) { DebugHelper.AddModuleExt(GetType().Name, true); }
				bool fullBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
				UInt64 newFrame = fullBlock ? BlockDescriptor.getFrameCounter(di.u16_datablock) : (currentFrame + 1);
				CycleItem openCycle = null;
				foreach (CycleItem ci in openCycles)
				{
					if (ci.currentFrameCount == newFrame)
					{
						openCycle = ci; break;
					}
				}
				if (openCycle != null)
				{
					openCycle.complete = !isMultiBlock || !fullBlock || !(newFrame == currentFrame);
					currentFrame = newFrame;
					if (!openCycle.complete)
					{
						openCycle.BlocksToSend.Add(di);
						return null;
					}
				}

				openCycle = CycleItem.Create(di.s_datablock_descriptor);
				if (openCycle == null)
				{
					di.Unlock();
					return null;
				}

				openCycle.BlocksToSend.Add(di);
				openCycles.Add(openCycle);

				return openCycle;
			}
		}

		#region RunTime

		/// <summary>
		/// Turns a command into a laboratory item under backLock. The previous item's Last is
		/// copied across so Update compares with what was last emitted; the new item starts with no
		/// block and a zero counter. Unknown commands and rejected parameters change nothing. If no
		/// cycle is open, a cycle holding just this item is started. Exceptions are reported at
		/// Info level.
		/// </summary>
		private void CommandInput_GotNewDataEvent(object sender, DataEventArgs e)
		{
			try
			{
				SFCommand command = e.NewData as SFCommand;
				if (command == null) { return; }

				lock (backLock)
				{
					Int64 hosttime = 0;
					timingHelper.GetCurrentHostTimeStamp(ref hosttime);
					LabDataBase laboratoryDataItem = null;
					switch (command.Command)
					{
						case SFCommandSwitch.PTU:
							laboratoryDataItem = LabDataPTU.Create(command.Parameters, hosttime, timingHelper.HostTiming.ClockFrequency);
							if ((laboratoryDataItem != null) && laboratoryData.ContainsKey(laboratoryDataItem.selector))
							{
								(laboratoryDataItem as LabDataPTU).Last = (laboratoryData[laboratoryDataItem.selector] as LabDataPTU).Last;
							}
							break;
						case SFCommandSwitch.DopplerGenerator:
							laboratoryDataItem = LabDataDG.Create(command.Parameters, hosttime, timingHelper.HostTiming.ClockFrequency);
							if ((laboratoryDataItem != null) && laboratoryData.ContainsKey(laboratoryDataItem.selector))
							{
								(laboratoryDataItem as LabDataDG).Last = (laboratoryData[laboratoryDataItem.selector] as LabDataDG).Last;
							}
							break;
						case SFCommandSwitch.GPS:
							laboratoryDataItem = LabDataGPS.Create(command.Parameters, hosttime, timingHelper.HostTiming.ClockFrequency);
							if ((laboratoryDataItem != null) && laboratoryData.ContainsKey(laboratoryDataItem.selector))
							{
								(laboratoryDataItem as LabDataGPS).Last = (laboratoryData[laboratoryDataItem.selector] as LabDataGPS).Last;
							}
							break;
						default: return; // nothing to log...
					}

					if (laboratoryDataItem == null) return;

					// Replaces any item with the same selector; IDs above 3 give selector 0 and
					// share that key.
					laboratoryData[laboratoryDataItem.selector] = laboratoryDataItem;

					if (currentCycle == null)
					{
						// restart empty cycle...
						StartCycle(CycleItem.Create(laboratoryDataItem));
					}
				}

				// The worker is started only while monitoring or recording; otherwise it would
				// reset and exit at once.
				if (Controller.Instance.Monitoring || Controller.Instance.Recording)
				{
					EnsureWorkerRunning();
				}
			}
			catch (Exception ex)
			{
				ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
			}
		}

		/// <summary>
		/// Runs on the delivering thread and only stores work; all merging happens on the worker.
		/// </summary>
		private void umrrDataInput_GotNewDataEvent(object sender, DataEventArgs e)
		{
			// Replay and pause are refused with a message, and the block is dropped.
			if (Controller.Instance.Replaying || Controller.Instance.Pausing)
			{
				ErrorManager.Instance.HandleError(string.Format("Please remove module {0} when you replay a data file!", "DataPro_DataSync"), SwitchLevel.Info);
				return;
			}

			// data from replay, forward again...
			if (e.SyncType != SyncType.NewData) // we forward MetaInformation too
			{
				// Passed straight through, ahead of any block still waiting in the queue.
				umrrDataOutput.RaiseNewDataEvent(e);
				return;
			}

			try
			{
				DETECTION_INPUT di = e.NewData as DETECTION_INPUT;
				if (di == null) { return; }

				if (!BlockDescriptor.IsValidBlockDescriptor(di.s_datablock_descriptor)) { return; }
				// Start and end markers from the source are dropped; this module emits its own
				// around each merged cycle.
				if (BlockDescriptor.IsEndCycleBlock(di.s_datablock_descriptor)) { return; }
				if (BlockDescriptor.IsStartCycleBlock(di.s_datablock_descriptor)) { return; }

				// Valid blocks that are not sensor blocks are dropped here.
				if (BlockDescriptor.IsSensorBlock(di.s_datablock_descriptor))
				{
					// put di into pending buffer (as the receiver has done Lock()...) 
					lock (backLock)
					{
						// The clone is what gets queued and is later unlocked by SendBlock or a
						// discard path; the delivered block is unlocked again at once.
						di.Lock();
						DataBlocksToSend.Enqueue(di.Clone() as DETECTION_INPUT);
						di.Unlock();
						// The oldest clones are unlocked and dropped until fewer than 100 remain:
						// at 100 after the enqueue, one is removed, leaving 99.
						while (MaxNbOfPendingBuffer <= DataBlocksToSend.Count)
						{
							di = DataBlocksToSend.Dequeue();
							di.Unlock();
						}
					}
				}

				if (Controller.Instance.Monitoring || Controller.Instance.Recording)
				{
					EnsureWorkerRunning();
				}
			}
			catch
			{
				return; // forget about any errors and datablocks to be discarded.
			}
		}

		/// <summary>
		/// Emitting the previous cycle's end marker first keeps start and end markers from nesting.
		/// </summary>
		private void StartCycle(CycleItem cycle)
		{
			EndCycle();
			currentCycle = cycle;
		}

		/// <summary>
		/// Flushes currentCycle if it is complete: updates the laboratory items, then sends the
		/// start marker, the sensor blocks in order, every laboratory block and the end marker. A
		/// cycle still incomplete is flushed anyway once seven cycles wait behind it.
		/// </summary>
		private void SendPendingData()
		{
			if (currentCycle == null) { return; }

			currentCycle.complete |= (CyclesToSend.Count > 6);

			if (!currentCycle.complete) { return; }

			// Update Labdata...
			foreach (UInt32 key in laboratoryData.Keys)
			{
				laboratoryData[key].Update(currentCycle);
				// Laboratory items that have a block add their key, so the start marker's selector
				// lists them.
				if (laboratoryData[key].di != null) { currentCycle.currentSelector |= key; }
			}

			// send StartOfCycle
			SendStartCycle(currentCycle);

			// send all blocks...
			while (currentCycle.BlocksToSend.Any())
			{
				// SendBlock unlocks the source block after inserting its clone.
				SendBlock(currentCycle.BlocksToSend[0]);
				currentCycle.BlocksToSend.RemoveAt(0);
			}

			// Send Labdata...
			foreach (LabDataBase laboratoryDataBlock in laboratoryData.Values)
			{
				if (laboratoryDataBlock.di != null)
				{
					// Laboratory blocks are inserted as they are; a kept block is inserted again
					// in later cycles.
					umrrDataOutput.InsertData(laboratoryDataBlock.di);
				}
			}

			// send endOfCycle
			EndCycle();
		}

		/// <summary>
		/// Sends a clone and unlocks the source even when there is no cycle or the insertion
		/// throws. Also keeps the timing baseline for CheckGapTimeout: the highest timestamp seen
		/// and the first frequency of at least 1000. A block at 0 leaves it open, and a later block
		/// at 1,000,000 fixes it.
		/// </summary>
		private void SendBlock(DETECTION_INPUT di)
		{
			try
			{
				if (currentCycle == null) { return; }
				if (lastTimeStamp < di.s_datablock_descriptor.timestamp_value)
				{
					lastTimeStamp = di.s_datablock_descriptor.timestamp_value;
				}
				if (1000 > firstTimeStampFreq)
				{
					firstTimeStampFreq = di.s_datablock_descriptor.timestamp_frequency;
				}

				umrrDataOutput.InsertData(di.Clone() as DETECTION_INPUT);
			}
			finally
			{
				di?.Unlock();
			}
		}

		/// <summary>
		/// Sends the end marker and pops this cycle from the front of each sensor's open list, so
		/// that sensor's next open cycle becomes its oldest.
		/// </summary>
		private void EndCycle()
		{
			if (currentCycle == null) { return; }
			SendEndCycle();

			// remove from sensordata...
			foreach (SensorData sd in SensorsToMerge.Values)
			{
				if (sd.openCycles.Any())
				{
					if (currentCycle == sd.openCycles[0])
					{
						sd.openCycles.RemoveAt(0);
					}
				}
			}

			currentCycle = null;
		}

		/// <summary>
		/// Flushes the current cycle, then starts queued cycles in order and flushes each one that
		/// is complete. It stops when a started cycle stays incomplete or the queue is empty.
		/// </summary>
		private void UpdateCycleQueue()
		{
			SendPendingData();
			while (currentCycle == null)
			{
				if (!CyclesToSend.Any()) { break; }
				CycleItem nextCycle = CyclesToSend.Dequeue();
				SensorData sensorDataCausingCycle = null;
				foreach (SensorData sd in SensorsToMerge.Values)
				{
					if (sensorDataCausingCycle != null) { break; }
					if (sd.openCycles.Any())
					{
						if (nextCycle == sd.openCycles[0]) { sensorDataCausingCycle = sd; }
					}
				}

				StartCycle(nextCycle);

				if (sensorDataCausingCycle != null)
				{
					// A cycle that is already complete is removed from the open list of the sensor
					// whose oldest entry it was before it is flushed.
					if (nextCycle.complete)
					{
						sensorDataCausingCycle.openCycles.RemoveAt(0);
					}
				}

				SendPendingData();
			}
		}

		/// <summary>
		/// A marker is an empty block (size 0, frequency -1) carrying only a selector and a
		/// timestamp.
		/// </summary>
		private void SendCycleMarker(UInt32 selector, Int64 hostTime)
		{
			DETECTION_INPUT di = new DETECTION_INPUT();
			di.CurrentMessageReceiveState = DETECTION_INPUT.MessageReceiveState.DataFinishedSuccess;
			di.s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR();
			di.s_datablock_descriptor.sensorID = selector;
			di.s_datablock_descriptor.timestamp_value = hostTime;
			di.s_datablock_descriptor.timestamp_frequency = -1;
			di.s_datablock_descriptor.blocksize = 0;

			umrrDataOutput.InsertData(di);
		}

		private void SendStartCycle(CycleItem ci)
		{
			SendCycleMarker(ci.currentSelector, ci.cycleTimeStamp);
		}

		/// <summary>
		/// End markers carry selector 0 and the current host time instead of the cycle timestamp.
		/// </summary>
		private void SendEndCycle()
		{
			Int64 hosttime = 0;
			timingHelper.GetCurrentHostTimeStamp(ref hosttime);
			SendCycleMarker(0, hosttime);
		}

		/// <summary>
		/// Opens ci for the sensor, adds the block and advances currentFrame: to the frame counter
		/// for a module-port block, otherwise by one. Always returns true.
		/// </summary>
		private bool QueueSensorBlockToSend(SensorData sd, CycleItem ci, DETECTION_INPUT di)
		{
			sd.openCycles.Add(ci);
			ci.BlocksToSend.Add(di);
			//different handling for compensation vectors...
			sd.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
			UInt64 newFrame = sd.isMultiBlock ? BlockDescriptor.getFrameCounter(di.u16_datablock) : (sd.currentFrame + 1);
			sd.currentFrame = newFrame;
			return true;
		}

		/// <summary>
		/// Adds the block to currentCycle and ORs the block's selector into it, leaving
		/// currentFrame untouched; callers must have a current cycle.
		/// </summary>
		private bool QueueSensorBlockToSend(SensorData sd, DETECTION_INPUT di)
		{
			//different handling for compensation vectors...
			sd.openCycles.Add(currentCycle);
			currentCycle.currentSelector |= BlockDescriptor.GetSelector(di.s_datablock_descriptor);
			currentCycle.BlocksToSend.Add(di);
			sd.isMultiBlock = BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor);
			return true;
		}

		/// <summary>
		/// Creates a cycle queued behind currentCycle for a block that cannot join it; an invalid
		/// descriptor unlocks and drops the block.
		/// </summary>
		private bool CreateAddCycleForFutureUse(SensorData sd, DETECTION_INPUT di)
		{
			CycleItem newCycle = CycleItem.Create(di.s_datablock_descriptor);
			if (newCycle == null)
			{
				di.Unlock();
				return false;
			}

			CyclesToSend.Enqueue(newCycle);
			return QueueSensorBlockToSend(sd, newCycle, di);
		}

		/// <summary>
		/// Marks currentCycle complete when the gap since the newest emitted block exceeds the
		/// configured timeout, then always runs UpdateCycleQueue. Example: a frequency of 1,000,000
		/// and a gap of 80,000 ticks give 80 ms. Without a cycle or a known frequency, only the
		/// flush runs.
		/// </summary>
		private void CheckGapTimeout(_DATABLOCK_DESCRIPTOR? descriptor)
		{
			try
			{
				if ((currentCycle == null)
					|| (firstTimeStampFreq <= 0))
				{ return; }

				Int64 timestamp = 0;
				timingHelper.GetCurrentHostTimeStamp(ref timestamp);
				// With no descriptor, the current host time is used.
				Int64 newTimeStamp = descriptor.HasValue ? descriptor.Value.timestamp_value : timestamp;
				double duration = (1000.0 * (newTimeStamp - lastTimeStamp)) / firstTimeStampFreq;
				// Any selector bit above the low byte chooses TimeOutForSensorCycle; otherwise
				// TimeOutForAuxCycle applies.
				double timeOut = ((currentCycle.currentSelector & 0xffffff00) > 0) ? settings.TimeOutForSensorCycle : settings.TimeOutForAuxCycle;
				currentCycle.complete |= duration > timeOut;
			}
			finally
			{
				UpdateCycleQueue();
			}
		}

		/// <summary>
		/// Places one dequeued block in a cycle. Returns false when the block is unlocked and
		/// dropped here, and true otherwise.
		/// </summary>
		private bool HandleSensorData(DETECTION_INPUT di)
		{
			if (di == null) return false;
			UInt32 sensorID = BlockDescriptor.GetSelector(di.s_datablock_descriptor);
			if (!SensorsToMerge.ContainsKey(sensorID))
			{
				// create new entry for new sensor...
				SensorData createdSensor = SensorData.Create(di);
				if (createdSensor == null)
				{
					di.Unlock();
					return false;
				}
				SensorsToMerge[sensorID] = createdSensor;
			}

			SensorData sensorData = SensorsToMerge[sensorID];
			// The frame counter stays the sensor's current one unless the selector marks a
			// module-port block, which supplies its own.
			UInt64 newFrameCounter = sensorData.currentFrame;

			// Realtime data...
			if (BlockDescriptor.IsModulePortSelector(di.s_datablock_descriptor.sensorID))
			{
				newFrameCounter = BlockDescriptor.getFrameCounter(di);
				UInt16 DBNum = (UInt16)(di.u16_datablock[5] / 256);
			}

			// A frame counter lower than the last one ends the current cycle and drops this block.
			if (newFrameCounter < sensorData.currentFrame)
			{
				EndCycle(); // we reached counter=0 again...
				di.Unlock();
				return false; // discard data... negative counter only happens for cycles < first cycle to be recorded...
			}

			// do we have a running cycle?
			if (sensorData.openCycles.Any())
			{
				// yes... send data or add...
				CycleItem merged = sensorData.AddDataBlock(di);
				if (merged != null) { CyclesToSend.Enqueue(merged); }
				UpdateCycleQueue();
				return true;
			}

			sensorData.currentFrame = newFrameCounter;

			if (currentCycle == null) // so far, no cycle at all... 
			{
				CycleItem newCycle = CycleItem.Create(di.s_datablock_descriptor);
				if (newCycle == null)
				{
					di.Unlock();
					return false;
				}

				StartCycle(newCycle);
				return QueueSensorBlockToSend(sensorData, newCycle, di);
			}

			if (((currentCycle.currentSelector & 0xFF) == 0) && ((currentCycle.currentSelector & 0xFFFFFF00) != 0))
			{
				//only laboratory data in current cycle, add...
				return QueueSensorBlockToSend(sensorData, currentCycle, di);
			}

			//if already contained in current cycle, create a new cycle...
			if ((currentCycle.currentSelector & sensorID) > 0)
			{
				return CreateAddCycleForFutureUse(sensorData, di);
			}

			// not everything for a cycle has been recorded yet...

			// no multi-block sensor data, so just add...
			if (!BlockDescriptor.IsModulePortDescriptor(di.s_datablock_descriptor))
			{
				return QueueSensorBlockToSend(sensorData, di);
			}


			// we need a new cycle for that, and we can only have one more cycle at a max...
			SensorData otherSensor = null;
			// Looks for the sensor whose oldest open cycle is currentCycle.
			foreach (SensorData sd in SensorsToMerge.Values)
			{
				if (sd.openCycles.Any())
				{
					if (currentCycle == sd.openCycles[0])
					{
						otherSensor = sd;
						break;
					}
				}
			}

			// If there is no owner, or the owner is multi-block, the block starts a later cycle.
			// Otherwise currentCycle is detached from that owner and this sensor takes it over.
			if ((otherSensor == null) || (otherSensor.isMultiBlock))
			{
				return CreateAddCycleForFutureUse(sensorData, di);
			}

			otherSensor.openCycles.RemoveAt(0);

			return QueueSensorBlockToSend(sensorData, currentCycle, di);
		}

		#endregion RunTime

		/// <summary>
		/// Starts the worker only if it is idle; both event handlers call this.
		/// </summary>
		private void EnsureWorkerRunning()
		{
			if (!backgroundworker.IsBusy)
				backgroundworker.RunWorkerAsync();
		}
		/// <summary>
		/// Each pass handles at most one pending block under backLock. When nothing was handled, it
		/// sleeps 10 ms outside the lock so the event handlers can enqueue meanwhile. Leaving
		/// monitoring and recording resets all state and ends the loop until the next event
		/// restarts it. Exceptions are reported, and the loop continues.
		/// </summary>
		private void Backgroundworker_DoWork(object sender, DoWorkEventArgs e)
		{
			int countLoops = 0;
			while (!backgroundworker.CancellationPending)
			{
				try
				{
					int SleepInMS = 10;
					lock (backLock)
					{
						if (!Controller.Instance.Monitoring && !Controller.Instance.Recording)
						{
							Reset();
							ResetDebug();
							break;
						}
						if (DataBlocksToSend.Any())
						{
							DETECTION_INPUT di = DataBlocksToSend.Dequeue();
							// The gap check comes first, so a long gap flushes the waiting cycle
							// before this block is placed.
							CheckGapTimeout(di.s_datablock_descriptor);
							HandleSensorData(di);
							LogDataInfo(di);
							countLoops++;
							if (countLoops < 5)
							{
								SleepInMS = -1; //yield()
								countLoops = 0;
							}
						}
						else
						{
							countLoops = 0;
						}
					}
					if (SleepInMS >= 0) Thread.Sleep(SleepInMS);
				}
				catch (Exception ex)
				{
					ErrorManager.Instance.HandleException(ex, SwitchLevel.Info);
				}
			}
		}

		#region Debug
		/// <summary>
		/// Type name, cached on first use.
		/// </summary>
		private string module
		{
			get
			{
				if (_module == null) { _module = GetType().Name; }
				return _module;
			}
		}

		private string _module = null;

		private void ResetDebug()
		{
		}


		private void LogDataInfo(DETECTION_INPUT d)
		{
		}

		#endregion Debug
	}
}
