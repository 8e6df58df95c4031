/*
 * Wraps one loaded file's channels so a bound view can edit them. Setting Channels groups the
 * channels whose usage type is below 10 into sensors, either by the number after "ID" in a channel
 * name or by similar offsets, and then picks a selected sensor. Each of the six offset string
 * properties parses user text, writes the value into every channel of the selected sensor, pushes
 * the prior display text onto the inherited undo stack and recomputes Changed. Changed is measured
 * against a baseline snapshot of all channel offsets, which the constructor and GotSaved take.
 * InitValues holds one channel's six offsets for that snapshot.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace CANSpecReader.ViewModel
{
    /// <summary>
    /// Copies a channel's six offsets when constructed; since they are floats, later edits to the
    /// channel leave this copy unchanged, which is what lets InitValuesDiffer detect edits.
    /// </summary>
    public class InitValues
    {
        public float x;
        public float y;
        public float z;
        public float xori;
        public float xzori;
        public float yzori;
        public InitValues(NORVOLINFileChannel ch)
        {
            this.x = ch.X_Offset;
            this.y = ch.Y_Offset;
            this.z = ch.Z_Offset;
            this.xori = ch.X_Ori_Offset;
            this.xzori = ch.XZ_Ori_Offset;
            this.yzori = ch.YZ_Ori_Offset;
        }
    }


    /// <summary>
    /// undoStack, redoStack and trackStack come from TrackableObject; each undo entry pushed here
    /// is a tuple of this object, a property name and the value before the change.
    /// </summary>
    public class FileViewModel : TrackableObject
    {
        /// <summary>
        /// List of IDs that are "sameID", "differentID", "noID"
        /// </summary>
        private enum IDCheckValue
        {
            sameID,
            differentID,
            noID
        }

        /// <summary>
        /// Baseline offsets keyed by channel name, set by the constructor and GotSaved and read by
        /// the Init_* getters and InitValuesDiffer.
        /// </summary>
        private Dictionary<string, InitValues> initChannels;

        private KeyValuePair<string, NORVOLINFile> _NORVOLINFile { get; set; }

        public string FileName
        {
            get
            {
                // Text after the last backslash of the path key, e.g. "dir\sub\file.ext" gives
                // "file.ext"; a key with no backslash is returned whole.
                return this.NORVOLINFile.Key.Split(new char[] { '\\' }).Last();
            }
            // Empty setter: the value is derived from NORVOLINFile.
            private set { }
        }

        public string FilePath
        {
            get
            {
                return this.NORVOLINFile.Key;
            }
            private set { }
        }


        public KeyValuePair<string, NORVOLINFile> NORVOLINFile
        {
            get
            {
                return this._NORVOLINFile;
            }
            set
            {
                // Equality compares the pair's fields, so assigning an equal pair raises nothing;
                // only FilePath and FileName are announced because they derive from it.
                if (!this._NORVOLINFile.Equals(value))
                {
                    this._NORVOLINFile = value;
                    this.NotifyPropertyChanged("FilePath");
                    this.NotifyPropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// Starts empty, so Channels and Sensors are non-null before the first assignment.
        /// </summary>
        private Dictionary<string, NORVOLINFileChannel> _Channels { get; set; } =
            new Dictionary<string, NORVOLINFileChannel>();

        public Dictionary<string, NORVOLINFileChannel> Channels
        {
            get
            {
                return this._Channels;
            }
            set
            {
                // Reference check: assigning the same dictionary instance again does not regroup;
                // Sensors is rebuilt before Channels is announced, so Channels listeners see
                // matching sensors.
                if (this._Channels != value)
                {
                    this._Channels = value;
                    this.Sensors = GetSensors(value);
                    this.NotifyPropertyChanged("Channels");
                }
            }
        }

        private Dictionary<int, Dictionary<string, NORVOLINFileChannel>> _Sensors { get; set; } =
            new Dictionary<int, Dictionary<string, NORVOLINFileChannel>>();
        public Dictionary<int, Dictionary<string, NORVOLINFileChannel>> Sensors
        {

            get
            {
                return this._Sensors;
            }
            // Assigned here only by the Channels setter.
            private set
            {
                if (this._Sensors != value)
                {
                    this._Sensors = value;
                    this.NotifyPropertyChanged("Sensors");
                    // A first sensor is chosen only while none is selected; otherwise replacing
                    // Channels moves the selection to the new sensor with the same key, or the first.
                    if (value != null && value.Any())
                    {
                        var selSensor = this.SelectedSensor;
                        // A default pair has a null Value, meaning nothing is selected yet.
                        if (selSensor.Equals(default(KeyValuePair<int, Dictionary<string, SmartFrame.Basic.CANSpec.NORVOLINFileChannel>>)))
                        {
                            this.SelectedSensor = value.First();
                        }
                        else
                        {
                            // Writes the backing field instead of SelectedSensor, so this
                            // automatic reselection is not pushed onto the undo stack.
                            this._SelectedSensor = value.ContainsKey(selSensor.Key) ? value.First(s => s.Key == selSensor.Key) : value.First();
                            this.NotifyPropertyChanged("SelectedSensor");
                        }
                    }
                }
            }
        }

        private KeyValuePair<int, Dictionary<string, NORVOLINFileChannel>> _SelectedSensor { get; set; }

        /// <summary>
        /// The sensor group whose channels the offset setters edit and whose first channel keys the
        /// Init_* getters.
        /// </summary>
        public KeyValuePair<int, Dictionary<string, NORVOLINFileChannel>> SelectedSensor
        {
            get
            {
                return this._SelectedSensor;
            }
            set
            {
                if (!this._SelectedSensor.Equals(value))
                {
                    // Leaving the default pair is not recorded, so undo cannot step back to no
                    // selection; later changes push the previous pair while tracking is on, and
                    // any new change clears redo.
                    if (!this._SelectedSensor.Equals(default(KeyValuePair<int, Dictionary<string, NORVOLINFileChannel>>)))
                        if (this.trackStack)
                        {
                            this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "SelectedSensor", this._SelectedSensor));
                            this.redoStack.Clear();
                        }
                    this._SelectedSensor = value;
                    this.NotifyPropertyChanged("SelectedSensor");
                }
            }
        }

        public float Init_X_Offset
        {
            // Baseline of the selected sensor's first channel, rounded to two places (e.g. 1.237
            // shows as 1.24); one channel can stand for the sensor because the offset setters
            // write the same value into all of its channels.
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].x, 2); }
            // The assigned value is ignored; assigning anything only tells bindings to re-read the
            // baseline.
            set { this.NotifyPropertyChanged("Init_X_Offset"); }
        }

        public float Init_Y_Offset
        {
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].y, 2); }
            set { this.NotifyPropertyChanged("Init_Y_Offset"); }
        }

        public float Init_Z_Offset
        {
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].z, 2); }
            set { this.NotifyPropertyChanged("Init_Z_Offset"); }
        }
        public float Init_X_Ori_Offset
        {
            // Orientation baselines are rounded to whole numbers, e.g. 89.6 gives 90.
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].xori,0 ); }
            set { this.NotifyPropertyChanged("Init_X_Ori_Offset"); }
        }

        public float Init_XZ_Ori_Offset
        {
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].xzori,0 ); }
            set { this.NotifyPropertyChanged("Init_XZ_Ori_Offset"); }
        }

        public float Init_YZ_Ori_Offset
        {
            get { return (float)Math.Round(this.initChannels[this.SelectedSensor.Value.First().Key].yzori, 0); }
            set { this.NotifyPropertyChanged("Init_YZ_Ori_Offset"); }
        }


        /// <summary>
        /// Display text; null until X_Offset is first set, so the getter returns null before then.
        /// </summary>
        private string UI_X_Offset { get; set; }

        /// <summary>
        /// Last raw text assigned, used only to skip repeated assignments of the same string.
        /// </summary>
        private string _X_Offset { get; set; }
        public string X_Offset
        {
            get { return this.UI_X_Offset; }
            set
            {
                // Compared with the last raw input, not the formatted display, so assigning the
                // same raw text again does nothing.
                if (this._X_Offset != value)
                {
                    if (this.trackStack)
                    {
                        // Undo records the previous display text, not the previous raw input.
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "X_Offset", this.UI_X_Offset));
                        this.redoStack.Clear();
                    }

                    // Parsed once, so the same number drives both the display and every channel of
                    // the selected sensor.
                    var val = HMIConverter.getFloat(value);
                    this._X_Offset = value;
                    // Text ending in a comma is kept as typed, so a partly entered decimal like
                    // "3," is not reformatted while being typed; otherwise the display shows the
                    // value rounded and formatted with two decimals, while channels get the
                    // unrounded value.
                    this.UI_X_Offset = value.EndsWith(",") ? value : Math.Round(val, 2).ToString("F2");
                    // Every channel in the selected sensor receives the same offset, keeping the
                    // group consistent.
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.X_Offset = val;
                    }
                    // Rechecks all channels against the baseline, so returning an offset to its
                    // loaded value clears Changed if no other channel differs.
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("X_Offset");
                }
            }
        }

        private string UI_Y_Offset { get; set; }

        private string _Y_Offset { get; set; }
        /// <summary>
        /// Same flow as X_Offset, for the Y axis.
        /// </summary>
        public string Y_Offset
        {
            get { return this.UI_Y_Offset; }
            set
            {
                if (this._Y_Offset != value)
                {
                    if (this.trackStack)
                    {
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "Y_Offset", this.UI_Y_Offset));
                        this.redoStack.Clear();
                    }

                    var val = HMIConverter.getFloat(value);
                    this._Y_Offset = value;
                    this.UI_Y_Offset = value.EndsWith(",") ? value : Math.Round(val, 2).ToString("F2");
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.Y_Offset = val;
                    }
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("Y_Offset");
                }
            }
        }

        private string UI_Z_Offset { get; set; }

        private string _Z_Offset { get; set; }
        /// <summary>
        /// Same flow as X_Offset, for the Z axis.
        /// </summary>
        public string Z_Offset
        {
            get { return this.UI_Z_Offset; }
            set
            {
                if (this._Z_Offset != value)
                {
                    if (this.trackStack)
                    {
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "Z_Offset", this.UI_Z_Offset));
                        this.redoStack.Clear();
                    }
                    var val = HMIConverter.getFloat(value);
                    this._Z_Offset = value;

                    this.UI_Z_Offset = value.EndsWith(",") ? value : Math.Round(val, 2).ToString("F2");
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.Z_Offset = val;
                    }
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("Z_Offset");
                }
            }
        }

        private string UI_X_Ori_Offset { get; set; }
        private string _X_Ori_Offset { get; set; }
        /// <summary>
        /// Same flow as X_Offset, but the display is rounded to a whole number with F0, e.g. 12.6
        /// shows as "13".
        /// </summary>
        public string X_Ori_Offset
        {
            get { return this.UI_X_Ori_Offset; }
            set
            {
                if (this._X_Ori_Offset != value)
                {
                    if (this.trackStack)
                    {
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "X_Ori_Offset", this.UI_X_Ori_Offset));
                        this.redoStack.Clear();
                    }
                    var val = HMIConverter.getFloat(value);
                    this._X_Ori_Offset = value;
                    this.UI_X_Ori_Offset = value.EndsWith(",") ? value : Math.Round(val, 0).ToString("F0");
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.X_Ori_Offset = val;
                    }
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("X_Ori_Offset");
                }
            }
        }
        private string UI_XZ_Ori_Offset { get; set; }
        private string _XZ_Ori_Offset { get; set; }
        /// <summary>
        /// Same flow as X_Ori_Offset, for the XZ orientation.
        /// </summary>
        public string XZ_Ori_Offset
        {
            get { return this.UI_XZ_Ori_Offset; }
            set
            {
                if (this._XZ_Ori_Offset != value)
                {
                    if (this.trackStack)
                    {
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "XZ_Ori_Offset", this.UI_XZ_Ori_Offset));
                        this.redoStack.Clear();
                    }
                    var val = HMIConverter.getFloat(value);
                    this._XZ_Ori_Offset = value;
                    this.UI_XZ_Ori_Offset = value.EndsWith(",") ? value : Math.Round(val, 0).ToString("F0");
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.XZ_Ori_Offset = val;
                    }
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("XZ_Ori_Offset");
                }
            }
        }
        private string UI_YZ_Ori_Offset { get; set; }

        private string _YZ_Ori_Offset { get; set; }
        /// <summary>
        /// Same flow as X_Ori_Offset, for the YZ orientation.
        /// </summary>
        public string YZ_Ori_Offset
        {
            get { return this.UI_YZ_Ori_Offset; }
            set
            {
                if (this._YZ_Ori_Offset != value)
                {
                    if (this.trackStack)
                    {
                        this.undoStack.Push(new System.Tuple<Object, String, Object>(this, "YZ_Ori_Offset", this.UI_YZ_Ori_Offset));
                        this.redoStack.Clear();
                    }
                    var val = HMIConverter.getFloat(value);
                    this._YZ_Ori_Offset = value;
                    this.UI_YZ_Ori_Offset = value.EndsWith(",") ? value : Math.Round(val, 0).ToString("F0");
                    foreach (var item in this.SelectedSensor.Value)
                    {
                        item.Value.YZ_Ori_Offset = val;
                    }
                    this.Changed = this.InitValuesDiffer();
                    this.NotifyPropertyChanged("YZ_Ori_Offset");
                }
            }
        }

        private bool _Changed;
        /// <summary>
        /// True while any channel offset differs from the baseline; set by the offset setters and
        /// cleared by GotSaved.
        /// </summary>
        public bool Changed
        {
            get { return this._Changed; }
            set
            {
                if (this._Changed != value)
                {
                    this._Changed = value;
                    this.NotifyPropertyChanged("Changed");
                }
            }
        }

        /// <summary>
        /// Call after the file is written: the current Channels become the new baseline, so later
        /// edits are measured from the saved state.
        /// </summary>
        public void GotSaved()
        {
            this.SetInitValues(this.Channels);
            this.Changed = false;
        }
        /// <summary>
        /// Builds a complete new snapshot before replacing the old one.
        /// </summary>
        private void SetInitValues(Dictionary<string, NORVOLINFileChannel> channels)
        {
            Dictionary<string, InitValues> vals = new Dictionary<string, InitValues>();
            foreach (var item in channels)
            {
                vals.Add(item.Key, new InitValues(item.Value));
            }
            this.initChannels = vals;
        }





        /// <summary>
        /// The baseline comes from the file's own channel dictionary; Channels, and so Sensors,
        /// stay empty until Channels is assigned.
        /// </summary>
        public FileViewModel(KeyValuePair<string, NORVOLINFile> norvolinFile)
        {
            this.NORVOLINFile = norvolinFile;
            this.SetInitValues(norvolinFile.Value.Channels);

        }


        /// <summary>
        /// extract the ID from the "ChannelName"
        /// </summary>
        /// <param name="Ch"></param>
        /// <returns></returns>
        public int getChannelKey(NORVOLINFileChannel Ch)
        {
            // Uses the first "ID" in the name; a name without it gives -1.
            var index = Ch.ChannelName.IndexOf("ID");
            if (0 > index)
                return -1;
            // Collects every digit after "ID", not only the adjacent run, so "ID3_Ch12" yields
            // "312"; the result goes to HMIConverter.getInt with -1 as the fallback.
            return HMIConverter.getInt(new string((from c in Ch.ChannelName.Substring(index + 2) where Char.IsDigit(c) select c).ToArray<char>()), -1);
        }



        /// <summary>
        /// A channel with an ID and one without count as differentID; noID is returned only when
        /// both give -1.
        /// </summary>
        private IDCheckValue checkSensorID(NORVOLINFileChannel refCh, NORVOLINFileChannel Ch)
        {
            var refChKey = getChannelKey(refCh);
            var ChKey = getChannelKey(Ch);
            if (refChKey != ChKey)
                return IDCheckValue.differentID;
            else if (0 <= refChKey)
                return IDCheckValue.sameID;
            else
                return IDCheckValue.noID;
        }
        /// <summary>
        /// Channels with IDs are grouped by ID alone; when neither has one, they belong together if
        /// X, Y and Z all match within the 0.1 tolerance passed to IsEqual (e.g. 10.02 and 10.08),
        /// ignoring orientation offsets.
        /// </summary>
        private bool sameSensor(NORVOLINFileChannel refCh, NORVOLINFileChannel Ch)
        {
            switch (this.checkSensorID(refCh, Ch))
            {
                case IDCheckValue.sameID:
                    return true;
                case IDCheckValue.differentID:
                    return false;
                case IDCheckValue.noID:
                default:
                    return (Ch.X_Offset).IsEqual(refCh.X_Offset, 0.1f) &&
                           (Ch.Y_Offset).IsEqual(refCh.Y_Offset, 0.1f) &&
                           (Ch.Z_Offset).IsEqual(refCh.Z_Offset, 0.1f);
            }

        }

        /// <summary>
        /// First groups the channels into sensors keyed 0, 1, 2 in creation order, then rekeys the
        /// groups by ID.
        /// </summary>
        private Dictionary<int, Dictionary<string, NORVOLINFileChannel>> GetSensors(Dictionary<string, NORVOLINFileChannel> channels)
        {
            Dictionary<int, Dictionary<string, NORVOLINFileChannel>> sensors = new Dictionary<int, Dictionary<string, NORVOLINFileChannel>>();
            Dictionary<string, NORVOLINFileChannel> Ch = new Dictionary<string, NORVOLINFileChannel>();
            foreach (var item in channels)
            {
                // Channels with usage type 10 or above are left out of every sensor.
                if (item.Value.UsageType < 10)
                    Ch.Add(item.Key, item.Value);
            }
            foreach (var c in Ch)
            {
                Dictionary<string, NORVOLINFileChannel> sensor = null;
                // Defaults to the next free key, used when no existing group matches.
                var index = sensors.Count;
                if (sensors.Any())
                {
                    // Each group is represented by its first channel only, and the loop does not
                    // stop early, so the last matching group wins.
                    for (int i = 0; i < sensors.Values.Count; i++)
                    {
                        var refCh = sensors.Values.ElementAt(i).Values.ElementAt(0);
                        if (this.sameSensor(refCh, c.Value))
                        {
                            sensor = sensors.Values.ElementAt(i);
                            index = i;
                        }
                    }
                }
                if (sensor == null)
                {
                    sensor = new Dictionary<string, NORVOLINFileChannel>();
                }
                sensor.Add(c.Key, c.Value);
                // On a match this stores the same group again under its key; otherwise it adds a
                // new group at key sensors.Count.
                sensors[index] = sensor;
            }

            // sort them
            var initLength = sensors.Count;
            Dictionary<int, Dictionary<string, NORVOLINFileChannel>> sortedSensors = new Dictionary<int, Dictionary<string, NORVOLINFileChannel>>();
            // Groups whose first channel has an ID move to that ID as key; these IDs are distinct
            // because a channel with an ID joins the group whose first channel has the same ID.
            foreach (var key in sensors.Keys.ToArray())
            {
                var Id = getChannelKey(sensors[key].Values.ElementAt(0));
                if (0 <= Id)
                {
                    sortedSensors[Id] = sensors[key];
                    sensors.Remove(key);
                }
            }
            // Remaining groups without an ID fill the lowest keys not yet taken, in order: first
            // IDs 2, none, none end up keyed 2, 0, 1. The range 0 to initLength always has enough
            // free keys, since ID groups and ID-less groups together number initLength.
            for (int i = 0; (i < initLength) && sensors.Any(); i++)
            {
                if (!sortedSensors.ContainsKey(i))
                {
                    sortedSensors[i] = sensors.ElementAt(0).Value;
                    sensors.Remove(sensors.ElementAt(0).Key);
                }
            }
            return sortedSensors;
        }


        /// <summary>
        /// Exact float comparison for every channel in the snapshot; a null channel entry counts as
        /// different because comparing a float with a null float? is false.
        /// </summary>
        private bool InitValuesDiffer()
        {
            foreach (var ch in this.initChannels)
            {
                if (!(ch.Value.x == this.Channels[ch.Key]?.X_Offset) ||
                    !(ch.Value.y == this.Channels[ch.Key]?.Y_Offset) ||
                    !(ch.Value.z == this.Channels[ch.Key]?.Z_Offset) ||
                    !(ch.Value.xori == this.Channels[ch.Key]?.X_Ori_Offset) ||
                    !(ch.Value.xzori == this.Channels[ch.Key]?.XZ_Ori_Offset) ||
                    !(ch.Value.yzori == this.Channels[ch.Key]?.YZ_Ori_Offset))
                    return true;
            }
            return false;
        }
    }
}
