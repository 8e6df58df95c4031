using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Die Klasse bildet für einen Messzyklus einen CAN-Frame mit allen Sensoren und deren Signalen 
	/// ab, die aus dem CAN-Frame interpretiert werden können.
	/// Das sind zum einen alle Signale, die nicht Target oder Measurements-frames zugeordnetsind sowie
	/// alle Sensoren aus denen sich die gültigen Messungen in der Botschaft befanden.
	/// Desweiteren ist noch die Interface Definition für die Sensoren enthalten.
	/// </summary>
	public class InterpretedCANData: ICloneable, IDisposable
	{
		public int FileTime = -1;
		public int TriggeredSensorID = -1;
		public SFDataItem TriggerdCANFrame;

		public bool NewCANSpecLoaded;
		public List<Signal> ChannelList;
		public long ChannelHostTime;					/*< Host-time [µsec]of the acquisiton of the signal	*/
		public long ChannelHostTimeFreq;

		public List<Sensor> SensorList;
		public bool IsCompletedSensorList;              /**< indicates whether the sensorlist is completed*/

		public Dictionary<Int16, ICANSpecInterface> Interfaces { get; set; }

		public object Clone()
		{
			// Copies every field by reference except SensorList; ChannelList and Interfaces stay
			// shared with the original.
			InterpretedCANData NewData = MemberwiseClone() as InterpretedCANData;
			// SensorList has to be copied separately, because MemberwiseClone will copy references to the 
			// SensorList values ("shallow copy").
			NewData.SensorList = new List<Sensor>();
			// Throws NullReferenceException if SensorList is null.
			foreach (Sensor sensor in SensorList) {
				NewData.SensorList.Add(sensor.Clone() as Sensor);
			}
			
			// no copying of Interfaces for optimized building copy time

			return NewData;
		}

		/// <summary>
		/// Optimized Signal List Clone. If needed for NORVOLIN, create Signal List clone including properties
		/// </summary>
		/// <param name="origList">List of original signals</param>
		/// <param name="copyToList">List of signals in which origList will be replicated</param>
		/// <returns>"True", if all signals have been successfully cloned, else: "False"</returns>
		public static bool OptimizedSignalListClone(List<Signal> origList, List<Signal> copyToList)
		{
			// Lists of different length are rejected and left unchanged; the target list is never
			// resized.
			if (origList.Count != copyToList.Count)
				return false;
			for (int index = 0; index < origList.Count; index++) {
				Signal sig = copyToList[index];
				// Existing target signals are reused in place when names match, avoiding new
				// allocations per cycle.
				if (!origList[index].OptimizedClone(ref sig))
					return false;
				copyToList[index] = sig;
			}
			return true;
		}

		public InterpretedCANData OptimizedClone(InterpretedCANData copyToData)
		{
			// The result of the ref overload is ignored, so a failed sensor clone still returns
			// the partly updated target.
			OptimizedClone(ref copyToData);
			return copyToData;
		}
		public bool OptimizedClone(ref InterpretedCANData copyToData)
		{
			if (copyToData == null)
				copyToData = MemberwiseClone() as InterpretedCANData;
			else {
				// copy refs:
				copyToData.ChannelList = this.ChannelList;
				copyToData.TriggerdCANFrame = this.TriggerdCANFrame;
				copyToData.TriggeredSensorID = this.TriggeredSensorID;
				copyToData.FileTime = this.FileTime;
				copyToData.IsCompletedSensorList = this.IsCompletedSensorList;
				copyToData.NewCANSpecLoaded = this.NewCANSpecLoaded;
				copyToData.ChannelHostTime = this.ChannelHostTime;
				copyToData.ChannelHostTimeFreq = this.ChannelHostTimeFreq;

				// SensorList has to be copied separately, because MemberwiseClone will copy references to the 
				// SensorList values ("shallow copy").
				if (copyToData.SensorList == null || copyToData.SensorList.Count != this.SensorList.Count) {
					copyToData.SensorList = new List<Sensor>();
					foreach (Sensor sensor in SensorList) {
						copyToData.SensorList.Add(sensor.Clone() as Sensor);
					}
				}
				else {
					for (int index = 0; index < this.SensorList.Count; index++) {
						Sensor sensor = copyToData.SensorList[index];
						if (!SensorList[index].OptimizedClone(ref sensor))
							return false;
						copyToData.SensorList[index] = sensor;
					}
				}

				if (Interfaces != null) {
					copyToData.Interfaces = new Dictionary<Int16, ICANSpecInterface>();
					foreach (var kvp in Interfaces) {
						// Every interface must be a NORVOLINFileInterface or the cast throws; a
						// duplicate interface ID across entries makes Add throw.
						copyToData.Interfaces.Add(kvp.Value.ID, (ICANSpecInterface)((NORVOLINFileInterface)kvp.Value).Clone());
					}
				}
			}

			return true;
		}

		/// <summary>
		/// GetSignalValue
		/// </summary>
		/// <param name="signalList"></param>
		/// <param name="names"></param>
		/// <returns></returns>
		public static object GetSignalValue(List<Signal> signalList, params string[] names)
		{
			return GetSignal(signalList, names)?.Value;
		}

		/// <summary>
		/// GetSignalValue for start/end name template
		/// </summary>
		/// <param name="signalList"></param>
		/// <param name="names"></param>
		/// <returns></returns>
		public static object GetSignalValue(List<Signal> signalList, params string[][] names)
		{
			object ret = null;
			// Each name group is tried in order; the first group giving a non-null value wins.
			foreach (string[] n in names) {
				ret = GetSignalValue(signalList, n);
				if (ret != null)
					break;
			}

			return ret;
		}

		/// <summary>
		/// GetSignal
		/// </summary>
		/// <param name="signalList"></param>
		/// <param name="templates"></param>
		/// <returns></returns>
		public static Signal GetSignal(List<Signal> signalList, params string[] templates)
		{
			// Returns the first matching signal in list order, or null if none matches.
			foreach (var item in signalList) {
				if (item.Is(templates)) {
					return item;
				}
			}

			return null;
		}

		public void Reset()
		{
			// A null sensor list is ignored; the channel signals are not reset.
			if (SensorList == null)
				return;

			foreach (Sensor sensor in SensorList)
				sensor.Reset();
		}

		// Implement IDisposable.
		// Do not make this method virtual.
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Checks the given signal list to see if a signal with the given name exists already. If so, the
		/// signal's value is changed to the given value, otherwise a signal with the given name and value
		/// is added to the list.
		/// </summary>
		/// <param name="signalName">The name of the signal to check.</param>
		/// <param name="signalList">The signal list to check for the given signal name.</param>
		/// <param name="newValue">The value prioritary used for the signal. If the signal does not exist, a 
		/// new signal with the given name will be added to the signal list and set to the given value, 
		/// otherwise this value will be set to the signal's value.</param>
		public static void CheckAndSetOrAddSignal(string signalName, List<Signal> signalList, object newValue)
		{
			// Matching goes through Is, so an alias equal to the name also counts; only the first
			// match is updated.
			var currChanBusID = GetSignal(signalList, signalName);
			if (currChanBusID != null) {
				currChanBusID.Value = newValue;
			}
			else {
				signalList.Add(new Signal(signalName, newValue));
			}
		}
	}
}
