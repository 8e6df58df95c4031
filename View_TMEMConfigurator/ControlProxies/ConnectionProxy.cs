/*
 * Keeps on-screen connection-status overlays in step with two observable dictionaries, one of
 * detected sensors and one of detected TMIBs, and keeps a box of unknown serial numbers. Setting
 * either dictionary detaches the old one, rebuilds every overlay through ReinitConnectionCtrl and
 * then subscribes to the new one. Add and Remove notifications change single overlays, while Reset
 * and key changes rebuild everything. Each overlay is a ConnectionStatusDrawable stored by key and
 * wrapped in a DrawableProxy, and it is drawn only while that proxy sits in the inherited
 * drawables list. UpdateControls repositions the overlays from world coordinates, spreads sensor
 * overlays that lie too close together and can drop unknown serials that have not been seen for a
 * while.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using SmartFrame.Basic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    /// <summary>
    /// Proxy that draws one connection overlay per detected sensor or TMIB on the master control,
    /// plus the unknown-serials box.
    /// </summary>
    public class ConnectionProxy : BaseProxy
    {
        /// <summary>
        /// Wraps unknownSerialsBoxDrawable, and IsUnknownSerialVisible shows or hides the box by
        /// adding this proxy to drawables or removing it.
        /// </summary>
        private DrawableProxy unknownSerialsBoxProxy;

        /// <summary>
        /// Minimum screen distance between sensor overlays, and also the step length used by
        /// calcConnectionDisplacement when it pushes overlays apart.
        /// </summary>
        private static int DISPLACEMENT = 100;

        /// <summary>
        /// Overlays keyed by sensor or TMIB key. For each key the drawable is created before its
        /// proxy, because the proxy wraps it.
        /// </summary>
        private Dictionary<int, ConnectionStatusDrawable> sensorConnectionDrawables = new Dictionary<int, ConnectionStatusDrawable>();
        private Dictionary<int, ConnectionStatusDrawable> tmibConnectionDrawables = new Dictionary<int, ConnectionStatusDrawable>();

        /// <summary>
        /// Proxies for the overlays above, with the same keys. Only membership of these proxies in
        /// drawables decides whether an overlay is rendered.
        /// </summary>
        private Dictionary<int, DrawableProxy> sensorConnectionProxies = new Dictionary<int, DrawableProxy>();
        private Dictionary<int, DrawableProxy> tmibConnectionProxies = new Dictionary<int, DrawableProxy>();

        private ObservableDictionary<uint, DetectedSensor> detectedSensors;
        public ObservableDictionary<uint, DetectedSensor> DetectedSensors
        {
            get { return detectedSensors; }
            set
            {
                // Assigning the same instance again is ignored, so the handlers are never attached
                // twice and no needless rebuild happens.
                if (detectedSensors == value) return;


                if (detectedSensors != null)
                {
                    detectedSensors.CollectionChanged -= DetectedSensors_CollectionChanged;
                    detectedSensors.PropertyChanged -= DetectedSensors_PropertyChanged;
                }

                detectedSensors = value;

                // The rebuild runs between detach and attach. With a null value the add step
                // returns early, so only the old overlays are removed.
                ReinitConnectionCtrl();

                if (detectedSensors != null)
                {
                    detectedSensors.CollectionChanged += DetectedSensors_CollectionChanged;
                    detectedSensors.PropertyChanged += DetectedSensors_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Read in UpdateControls: when true, unknown serials whose last sighting is older than the
        /// protocol time limit are removed.
        /// </summary>
        public bool RemoveOldUnkownSerials { get; set; }


        private void DetectedSensors_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of Key or AssignedSensorKey triggers a rebuild, because the key picks
            // the overlay's dictionary slot. Other property changes leave the overlays alone.
            if (sender is DetectedSensor && e.IsProperty("Key", "AssignedSensorKey"))
            {
                ReinitConnectionCtrl();
            }
        }


        private void DetectedSensors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Actions other than Reset, Add and Remove have no case here and leave the overlays
            // unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    ReinitConnectionCtrl();
                    break;

                case NotifyCollectionChangedAction.Add:
                    
                    foreach (var item in e.NewItems)
                    {
                        // Notification items are the dictionary's key/value pairs, so each is cast
                        // to KeyValuePair and its Value is added.
                        AddSensorConnection((DetectedSensor)((KeyValuePair<uint, DetectedSensor>)item).Value);
                    }
                    // initDX3D runs once per notification, after the whole batch has been added or
                    // removed.
                    initDX3D(TMEMControl);

                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (var item in e.OldItems)
                    {
                        RemoveSensorConnection((DetectedSensor)((KeyValuePair<uint, DetectedSensor>)item).Value);
                    }
                    initDX3D(TMEMControl);

                    break;

            }
        }


        private ObservableDictionary<uint, DetectedTMIB> detectedTMIBs;
        public ObservableDictionary<uint, DetectedTMIB> DetectedTMIBs
        {
        	get { return detectedTMIBs; }
        	set
			{
                if (detectedTMIBs == value) return;


                if (detectedTMIBs != null)
                {
                    detectedTMIBs.CollectionChanged -= DetectedTMIBs_CollectionChanged;
                    detectedTMIBs.PropertyChanged -= DetectedTMIBs_PropertyChanged;
                }

                detectedTMIBs = value;

                ReinitConnectionCtrl();

                if (detectedTMIBs != null)
                {
                    detectedTMIBs.CollectionChanged += DetectedTMIBs_CollectionChanged;
                    detectedTMIBs.PropertyChanged += DetectedTMIBs_PropertyChanged;
                }
            }
    	}

        private void DetectedTMIBs_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tmib = sender as DetectedTMIB;
            if (tmib != null)
            {
                // A new TMIB key moves the overlay to another slot, so a full rebuild is needed.
                if(e.IsProperty("Key"))
                    ReinitConnectionCtrl();

                // An IsActive change only marks the existing overlay dirty so it redraws. No
                // rebuild happens, and keys without an overlay are ignored.
                if (e.IsProperty("IsActive") && tmibConnectionDrawables.ContainsKey(tmib.Key))
                    tmibConnectionDrawables[tmib.Key].isDirty = true;
            }
        }

        private void DetectedTMIBs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    ReinitConnectionCtrl();
                    break;

                case NotifyCollectionChangedAction.Add:

                    foreach (var item in e.NewItems)
                    {
                        AddTMIBConnection((DetectedTMIB)((KeyValuePair<uint, DetectedTMIB>)item).Value);
                    }
                    initDX3D(TMEMControl);

                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (var item in e.OldItems)
                    {
                        RemoveTMIBConnection((DetectedTMIB)((KeyValuePair<uint, DetectedTMIB>)item).Value);
                    }
                    initDX3D(TMEMControl);

                    break;
            }
        }



        public bool IsUnknownSerialVisible 
        {
            // The box counts as visible exactly while its proxy is in drawables. The setter adds
            // or removes the proxy only when membership actually changes, so no duplicates occur.
            get { return drawables.Contains(unknownSerialsBoxProxy); }
            set
            {
                if (value)
                {
                    if (!drawables.Contains(unknownSerialsBoxProxy))
                    {
                        drawables.Add(unknownSerialsBoxProxy);
                    }
                }
                else
                {
                    if (drawables.Contains(unknownSerialsBoxProxy))
                    {
                        drawables.Remove(unknownSerialsBoxProxy);
                    }
                }
            }
        }

        public bool OffsetBox 
        { 
            // Passed straight through to the box drawable.
            get { return unknownSerialsBoxDrawable.OffsetBox; }
            set { unknownSerialsBoxDrawable.OffsetBox = value; }
        }

        private UnknownSerialsBoxDrawable unknownSerialsBoxDrawable = new UnknownSerialsBoxDrawable();



        /// <summary>
        /// The box proxy must exist before IsUnknownSerialVisible is set, because the setter adds
        /// that proxy to drawables. The box is therefore shown by default.
        /// </summary>
        public ConnectionProxy(MDXTMEMControl master)
            : base(master)
        {
            unknownSerialsBoxProxy = new DrawableProxy(unknownSerialsBoxDrawable);

            IsUnknownSerialVisible = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Both collections' handlers are detached first, so later collection changes no longer
            // reach this instance while its dictionaries are being emptied and set to null.
            if (disposing)
            {
                if (detectedSensors != null)
                {
                    detectedSensors.CollectionChanged -= DetectedSensors_CollectionChanged;
                    detectedSensors.PropertyChanged -= DetectedSensors_PropertyChanged;
                }
                if (detectedTMIBs != null)
                {
                    detectedTMIBs.CollectionChanged -= DetectedTMIBs_CollectionChanged;
                    detectedTMIBs.PropertyChanged -= DetectedTMIBs_PropertyChanged;
                }

                if (sensorConnectionDrawables != null)
                {
                    foreach (var d in sensorConnectionDrawables.Values)
                    {
                        if (d != null)
                            d.Dispose();
                    }
                    sensorConnectionDrawables.Clear();
                    sensorConnectionDrawables = null;
                }
                if (tmibConnectionDrawables != null)
                {
                    foreach (var d in tmibConnectionDrawables.Values)
                    {
                        if (d != null)
                            d.Dispose();
                    }
                    tmibConnectionDrawables.Clear();
                    tmibConnectionDrawables = null;
                }

                if (sensorConnectionProxies != null)
                    sensorConnectionProxies.Clear();
                sensorConnectionProxies = null;
                if(tmibConnectionProxies != null)
                    tmibConnectionProxies.Clear();
                tmibConnectionProxies = null;

                unknownSerialsBoxDrawable = null;
                unknownSerialsBoxProxy = null;
            }
            base.Dispose(disposing);
        }




        /// <summary>
        /// Full rebuild: remove every sensor and TMIB overlay, re-add one for each entry of both
        /// dictionaries (a null dictionary adds nothing), then call initDX3D once for all of them.
        /// </summary>
        public void ReinitConnectionCtrl()
        {
            RemoveAllConnections();
            AddSensorConnection(DetectedSensors);
            AddTMIBConnection(DetectedTMIBs);
            initDX3D(TMEMControl);
        }

        /// <summary>
        /// Returns null for a key that has no sensor overlay.
        /// </summary>
        internal ConnectionStatusDrawable getSensorDrawable(int key)
        {
            if (!sensorConnectionDrawables.ContainsKey(key))
                return null;

            return sensorConnectionDrawables[key];
        }

        private void AddSensorConnection(IEnumerable<KeyValuePair<uint, DetectedSensor>> enumarable)
        {
            if (enumarable == null)
                return;

            foreach (var item in enumarable)
            {
                AddSensorConnection(item.Value);
            }
        }

        /// <summary>
        /// Skips null wrappers and keys that tisf.validSensorKey rejects. For a known key the
        /// method reuses the existing drawable and proxy, and only refreshes position, wrapper and
        /// DPI. Calling it twice for key 5 therefore still leaves one drawable and one proxy in
        /// drawables.
        /// </summary>
        private void AddSensorConnection(DetectedSensor wrapper)
        {
            if (wrapper == null)
                return;

            if (!tisf.validSensorKey(wrapper.Key))
                return;

            if (!sensorConnectionDrawables.ContainsKey(wrapper.Key))
            {
                sensorConnectionDrawables.Add(wrapper.Key, new ConnectionStatusDrawable());
            }

            if (!sensorConnectionProxies.ContainsKey(wrapper.Key))
            {
                sensorConnectionProxies.Add(wrapper.Key, new DrawableProxy(sensorConnectionDrawables[wrapper.Key]));
            }
            sensorConnectionDrawables[wrapper.Key].Position = TMEMControl.WorldToScreen(tisf.Sensors[wrapper.Key].Position2D);

            sensorConnectionDrawables[wrapper.Key].Wrapper = wrapper;

            // Sends the master's current DPI to the drawable so it matches overlays that were
            // already scaled.
            sensorConnectionDrawables[wrapper.Key].Master_DPIChanged(TMEMControl);

            if (!drawables.Contains(sensorConnectionProxies[wrapper.Key]))
                drawables.Add(sensorConnectionProxies[wrapper.Key]);

            // Requests a repaint of the master control so the change becomes visible.
            TMEMControl.Invalidate();
        }

        private void RemoveAllConnections()
        {
            // The keys are copied with ToList because RemoveSensorConnection deletes entries from
            // the dictionary. Enumerating Keys directly would throw once the collection changed.
            foreach (var key in sensorConnectionDrawables.Keys.ToList())
            {
                RemoveSensorConnection(key);
            }
            foreach (var key in tmibConnectionDrawables.Keys.ToList())
            {
                RemoveTMIBConnection(key);
            }
        }

        private void RemoveSensorConnection(DetectedSensor wrapper)
        {
            RemoveSensorConnection(wrapper.Key);
        }
        /// <summary>
        /// deInitDX3D runs only for a proxy that is still in drawables, and always before that
        /// proxy is removed. The drawable's Wrapper is cleared before the entry is dropped. Missing
        /// keys are ignored.
        /// </summary>
        private void RemoveSensorConnection(int key)
        {
            if (sensorConnectionProxies.ContainsKey(key))
            {
                if (drawables.Contains(sensorConnectionProxies[key]))
                {
                    sensorConnectionProxies[key].deInitDX3D(TMEMControl);
                    drawables.Remove(sensorConnectionProxies[key]);
                }
                sensorConnectionProxies.Remove(key);
            }

            if (sensorConnectionDrawables.ContainsKey(key))
            {
                sensorConnectionDrawables[key].Wrapper = null;
                sensorConnectionDrawables.Remove(key);
            }

            TMEMControl.Invalidate();
        }

        private void AddTMIBConnection(IEnumerable<KeyValuePair<uint, DetectedTMIB>> enumarable)
        {
            if (enumarable == null)
                return;

            foreach (var item in enumarable)
            {
                AddTMIBConnection(item.Value);
            }
        }

        /// <summary>
        /// Unlike the sensor version, this adds only a new overlay. It returns if the wrapper
        /// IsMoxa, if an overlay or proxy for the key already exists, or if tisf.TMIBs has no entry
        /// for the key, so an existing overlay is never refreshed here.
        /// </summary>
        private void AddTMIBConnection(DetectedTMIB wrapper)
        {
            if (wrapper.IsMoxa)
                return;

            if (tmibConnectionDrawables.ContainsKey(wrapper.Key)
                || tmibConnectionProxies.ContainsKey(wrapper.Key)
                || !tisf.TMIBs.ContainsKey(wrapper.Key))
            {
                return;
            }

            tmibConnectionDrawables.Add(wrapper.Key, new ConnectionStatusDrawable());
            tmibConnectionDrawables[wrapper.Key].Wrapper = wrapper;
            tmibConnectionDrawables[wrapper.Key].Position = TMEMControl.WorldToScreen(tisf.TMIBs[wrapper.Key].Position);

            tmibConnectionDrawables[wrapper.Key].Master_DPIChanged(TMEMControl);

            tmibConnectionProxies.Add(wrapper.Key, new DrawableProxy(tmibConnectionDrawables[wrapper.Key]));
            drawables.Add(tmibConnectionProxies[wrapper.Key]);

            TMEMControl.Invalidate();
        }

        private void RemoveTMIBConnection(DetectedTMIB wrapper)
        {
            RemoveTMIBConnection(wrapper.Key);
        }
        /// <summary>
        /// Mirrors RemoveSensorConnection for TMIBs, but it leaves the drawable's Wrapper set when
        /// removing it.
        /// </summary>
        private void RemoveTMIBConnection(int key)
        {
            if (tmibConnectionProxies.ContainsKey(key))
            {
                if (drawables.Contains(tmibConnectionProxies[key]))
                {
                    tmibConnectionProxies[key].deInitDX3D(TMEMControl);
                    drawables.Remove(tmibConnectionProxies[key]);
                }
                tmibConnectionProxies.Remove(key);
            }

            if (tmibConnectionDrawables.ContainsKey(key))
            {
                tmibConnectionDrawables.Remove(key);
            }

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Stores the time of the latest sighting from Environment.TickCount, in milliseconds. The
        /// box is marked dirty only for a serial not yet listed; a repeat sighting just refreshes
        /// the timestamp.
        /// </summary>
        public void addUnknownSerial(uint serial)
        {
            if (!unknownSerialsBoxDrawable.UnknownSerials.ContainsKey(serial))
                unknownSerialsBoxDrawable.isDirty = true;

            unknownSerialsBoxDrawable.UnknownSerials[serial] = Environment.TickCount;

            TMEMControl.Invalidate();
        }
        public void addUnknownTMIBSerial(uint serial)
        {
            // Reverses the byte order of the serial, so for example 0x01020304 becomes 0x04030201.
            // A serial counts as already listed if either form is present, yet it is always stored
            // under the form that was passed in.
            uint IPv4 = BitConverter.ToUInt32(BitConverter.GetBytes(serial).Reverse().ToArray(), 0);
            if (!unknownSerialsBoxDrawable.UnknownTMIBSerials.ContainsKey(serial)
                && !unknownSerialsBoxDrawable.UnknownTMIBSerials.ContainsKey(IPv4))
                unknownSerialsBoxDrawable.isDirty = true;

            unknownSerialsBoxDrawable.UnknownTMIBSerials[serial] = Environment.TickCount;

            TMEMControl.Invalidate();
        }
        /// <summary>
        /// Removes the serial from both the sensor and the TMIB list, and marks the box dirty even
        /// when neither list held it.
        /// </summary>
        public void removeSerial(uint serial)
        {
            if (unknownSerialsBoxDrawable.UnknownSerials.ContainsKey(serial))
                unknownSerialsBoxDrawable.UnknownSerials.Remove(serial);
            if (unknownSerialsBoxDrawable.UnknownTMIBSerials.ContainsKey(serial))
                unknownSerialsBoxDrawable.UnknownTMIBSerials.Remove(serial);
            unknownSerialsBoxDrawable.isDirty = true;

            TMEMControl.Invalidate();
        }
        /// <summary>
        /// Empties both lists. Unlike the methods above it does not call Invalidate, so the box
        /// redraws at the next repaint.
        /// </summary>
        public void clearSerials()
        {
            unknownSerialsBoxDrawable.UnknownSerials.Clear();
            unknownSerialsBoxDrawable.UnknownTMIBSerials.Clear();
            unknownSerialsBoxDrawable.isDirty = true;
        }
        /// <summary>
        /// Total of listed unknown sensor serials and unknown TMIB serials.
        /// </summary>
        public int getWrongSerialNumbersCount()
        {
            return unknownSerialsBoxDrawable.UnknownSerials.Count + unknownSerialsBoxDrawable.UnknownTMIBSerials.Count;
        }

        /// <summary>
        /// Keys without a sensor overlay are ignored. The displacement given here replaces the
        /// previous one rather than adding to it.
        /// </summary>
        public void updateSensorConnectionDrawablePosition(int key, Point position, Vector displacement)
        {
            if (!sensorConnectionDrawables.ContainsKey(key))
                return;

            sensorConnectionDrawables[key].Position = position;
            sensorConnectionDrawables[key].Displacement = displacement;

            sensorConnectionDrawables[key].isDirty = true;
        }


        /// <summary>
        /// Order matters here. Positions are refreshed first, and sensor displacement is reset to
        /// zero, before calcConnectionDisplacement spreads the overlays again from those fresh
        /// positions. Nothing beyond base.UpdateControls happens while tisf is null.
        /// </summary>
        protected override void UpdateControls()
        {
            base.UpdateControls();

            if (tisf == null)
                return;

            // Keys are only read while their drawables' properties are set, so enumerating Keys
            // directly is fine here.
            foreach (var key in tmibConnectionDrawables.Keys)
            {
                if (tisf.TMIBs.ContainsKey(key))
                {
                    tmibConnectionDrawables[key].Position = TMEMControl.WorldToScreen(tisf.TMIBs[key].Position);
                    tmibConnectionDrawables[key].isDirty = true;
                }
            }
            foreach (var key in sensorConnectionDrawables.Keys)
            {
                // Passing an empty Vector clears the previous spreading before it is recomputed.
                updateSensorConnectionDrawablePosition(key, TMEMControl.WorldToScreen(tisf.Sensors[key].Position2D), new Vector());
            }
            calcConnectionDisplacement();

            if (RemoveOldUnkownSerials)
            {
                List<uint> oldSerials = new List<uint>();

                // Environment.TickCount is in milliseconds. An entry is old when tick - timestamp
                // > 0, so its last sighting came before now minus TIMEDIFF. The subtraction wraps
                // in unchecked int arithmetic, so this comparison survives TickCount overflow as
                // long as the gap fits in an int.
                int tick = Environment.TickCount - IWCommunicationTestProtocol.TIMEDIFF;

                // Old keys are gathered into a list first, because removeSerial changes the
                // dictionaries being filtered.
                oldSerials.AddRange(unknownSerialsBoxDrawable.UnknownSerials.Where(a => tick - a.Value > 0).Select(b => b.Key).ToList());
                oldSerials.AddRange(unknownSerialsBoxDrawable.UnknownTMIBSerials.Where(a => tick - a.Value > 0).Select(b => b.Key).ToList());
                foreach (var serial in oldSerials)
                {
                    removeSerial(serial);
                }
                if (oldSerials.Count > 0)
                {
                    unknownSerialsBoxDrawable.isDirty = true;
                }
            }
        }

        /// <summary>
        /// Greedy spreading of sensor overlays. Keys are taken in reverse enumeration order, the
        /// first one stays where it is, and each later overlay is checked against the displaced
        /// positions of those already handled. Whenever it is closer than DISPLACEMENT, it is
        /// pushed along the direction of its first conflict by DISPLACEMENT, then twice that, and
        /// so on.
        /// </summary>
        public void calcConnectionDisplacement()
        {
            List<Int32> indizesDone = new List<int>();
            foreach (int key in sensorConnectionDrawables.Keys.Reverse())
            {
                if (indizesDone.Count == 0)
                {
                    indizesDone.Add(key);
                    continue;
                }

                ConnectionStatusDrawable sensorAEUnit = sensorConnectionDrawables[key];
                Point root = sensorAEUnit.DisplacedPosition;
                int offset = 1;
                Vector displace = new Vector();
                bool dispFound = false;

                foreach (int k in indizesDone)
                {
                    Point next = sensorConnectionDrawables[k].DisplacedPosition;
                    Vector delta = root - next;
                    // Example: delta (30,40) has length 50, which is under 100. The direction
                    // becomes (0.6,0.8), and need = (60,80) - (30,40) = (30,40), which is assigned
                    // as Displacement.
                    if (delta.Length < DISPLACEMENT)
                    {
                        if (!dispFound)
                        {
                            displace = root - next;
                            // Two overlays at the same point give a zero vector that cannot be
                            // normalized into a direction, so they are pushed along the x axis
                            // instead.
                            if (displace.Length == 0)
                                displace = new Vector(1, 0);
                            displace.Normalize();
                            dispFound = true;
                        }

                        Vector need = displace * (DISPLACEMENT * (offset++));
                        need = need - delta;

                        sensorAEUnit.Displacement = need;
                        // root takes the new displaced position, so later comparisons in this loop
                        // measure from where the overlay now is.
                        root = sensorAEUnit.DisplacedPosition;
                    }
                }
                indizesDone.Add(key);
            }
        }

    	/// <summary>
    	/// Passes the DPI change to every sensor and TMIB overlay so each one rescales for the
    	/// master control.
    	/// </summary>
    	protected override void Master_DPIChanged(object sender, EventArgs e)
    	{
            foreach (var drawable in sensorConnectionDrawables.Values)
            {
                drawable.Master_DPIChanged(TMEMControl);
            }
            foreach (var drawable in tmibConnectionDrawables.Values)
            {
                drawable.Master_DPIChanged(TMEMControl);
            }
        }
    }
}
