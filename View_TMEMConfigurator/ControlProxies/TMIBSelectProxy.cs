/*
 * Keeps on-screen proxies for the TMIB units, sensors and connections of a TISF configuration in
 * step with its settings, and turns mouse and keyboard input on them into Data requests passed to
 * RequestExecute. Each proxy lives in one of three dictionaries keyed by its settings key and is
 * also put into the inherited drawables list so that it is rendered. Links are stored on both
 * sides: a TMIB proxy lists its connection keys and sensor keys, a sensor proxy holds one
 * connection key and one TMIB key (-1 for none), and a connection proxy holds both ends. Drawing a
 * connection goes from a double-click on a TMIB (provisional connection), through mouse moves
 * (free end follows the cursor), to a double-click on a sensor (CONNECT) or a cancel by Escape or
 * a remove click on empty space. UpdateControls reconciles all proxies with tisf, recomputes
 * sensor spreading and then repositions every connection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using SmartFrame.Basic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.WPF.Controls.Properties;
using Point = System.Windows.Point;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class TMIBSelectProxy : BaseProxy
    {
        #region Data
        /// <summary>
        /// Kind of request carried in Data: FETCH on a left click on a TMIB, MOVE while dragging
        /// one, REMOVE on a remove click on a TMIB, CONNECT when a sensor completes a connection,
        /// DISCONNECT on a remove click on a connection, TOGGLE_ACTIVE on a double-click on a
        /// connection, and DISPLACE once per sensor from calcSensorDisplacement.
        /// </summary>
        public enum Action
        {
            FETCH,
            MOVE,
            DROP,
            REMOVE,
            CONNECT,
            DISCONNECT,
            TOGGLE_ACTIVE,
            DISPLACE
        }

        /// <summary>
        /// Request payload that keeps the button, clicks, position and delta of the mouse event
        /// that caused it; DISPLACE requests are built from an empty MouseButtons.None event.
        /// </summary>
        public class Data : MouseEventArgs
        {
            public Data(MouseEventArgs ma) : base(
                                                 ma.Button
                                               , ma.Clicks
                                               , ma.X
                                               , ma.Y
                                               , ma.Delta) { }

            public Action Action { get; set; }
            /// <summary>
            /// World coordinates for FETCH and MOVE (converted by CoordTrafo.ScreenToWorld); for
            /// DISPLACE it is the sensor proxy's own Position.
            /// </summary>
            public Point At { get; set; }
            /// <summary>
            /// TMIB key for FETCH, MOVE, REMOVE, CONNECT, DISCONNECT and TOGGLE_ACTIVE; sensor key
            /// for DISPLACE.
            /// </summary>
            public int Key { get; set; }
            /// <summary>
            /// Sensor key for CONNECT, DISCONNECT and TOGGLE_ACTIVE.
            /// </summary>
            public int SensorKey { get; set; }
            public Vector Displacement { get; set; }
        }
        #endregion

        #region variables
        /// <summary>
        /// TMIB proxies by TMIB settings key; a proxy's Connection list also holds the key of a
        /// connection that is still being drawn from it.
        /// </summary>
        private  Dictionary<int, TMIBDrawableProxy>
                                tmibProxies             = new Dictionary<int, TMIBDrawableProxy>();
        private Dictionary<int, SensorDrawableProxy>
                                sensorProxies           = new Dictionary<int, SensorDrawableProxy>();
        private Dictionary<int, ConnectionDrawableProxy>
                                connectionProxies       = new Dictionary<int, ConnectionDrawableProxy>();
        /// <summary>
        /// True from doubleclickTMIB until the connection is completed on a sensor or cancelled; it
        /// changes how remove clicks, mouse moves, double-clicks and Escape are handled.
        /// </summary>
        private bool            isCurrentlyDrawingConnection;
        /// <summary>
        /// Key of the TMIB a connection is being drawn from, -1 when none; cancelDrawConnection and
        /// mouseDownSensorHit reset it.
        /// </summary>
        private int             drawTMIBID              = -1;
        /// <summary>
        /// Key of the provisional connection proxy being drawn, -1 when none.
        /// </summary>
        private int             drawConnectionID        = -1;
        private bool            showTMIBs               = true;
        private bool            showMoxa                = true;
        /// <summary>
        /// Minimum spacing and step length, in the same units as sensor positions, used to push
        /// overlapping sensors apart in calcSensorDisplacement.
        /// </summary>
        private static int      DISPLACEMENT            = 100;
        #endregion

        #region properties

        public bool IsEditEnabled { get; set; }

        /// <summary>
        /// Visibility of every non-Moxa TMIB proxy; the setter returns early when the value is
        /// unchanged and otherwise applies it to all matching proxies already present.
        /// </summary>
        public bool ShowTMIBs
        {
            get
            {
                return showTMIBs;
            }
            set
            {
                if (showTMIBs == value)
                    return;
                showTMIBs = value;
                foreach (var proxy in tmibProxies.Values)
                {
                    if (proxy.TMIB.UnitType != UnitType.Moxa)
                        proxy.IsVisible = value;
                }
            }
        }
        
        /// <summary>
        /// Same as ShowTMIBs, but for proxies whose unit type is Moxa.
        /// </summary>
        public bool ShowMoxa
        {
            get
            {
                return showMoxa;
            }
            set
            {
                if (showMoxa == value)
                    return;
                showMoxa = value;
                foreach (var proxy in tmibProxies.Values)
                {
                    if (proxy.TMIB.UnitType == UnitType.Moxa)
                        proxy.IsVisible = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Subscribes to the master's PropertyChanged so that ColorComHub changes recolor all
        /// proxies; Dispose removes the handler again.
        /// </summary>
        public TMIBSelectProxy(MDXTMEMControl master) : base(master)
        {
            master.PropertyChanged += TMEMControl_PropertyChanged;
        }

        #region Dispose Unmanaged Resources 

        /// <summary>
        /// Empties the three proxy maps and sets them to null, so no member that touches them can
        /// be used after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (tmibProxies != null)
                {
                    tmibProxies.Clear();
                }
                tmibProxies = null;
                if (sensorProxies != null)
                {
                    sensorProxies.Clear();
                }
                sensorProxies = null;
                if (connectionProxies != null)
                {
                    connectionProxies.Clear();
                }
                connectionProxies = null;
                if (TMEMControl != null)
                {
                    TMEMControl.PropertyChanged -= TMEMControl_PropertyChanged;
                }
                
            }
            base.Dispose(disposing);
            
        }
        #endregion 

        #region init DMBObjects (TMIBs and Sensors)
        /// <summary>
        /// Rebuilds all proxies from the given settings after clear(). TMIBs are added first
        /// because addConnection ignores a sensor whose TMIB proxy does not exist yet.
        /// </summary>
        public void initTMIBProxies(TISFSettings tisf)
        {
            clear();
            
            foreach (TMIBSettings tmib in tisf.TMIBs.Values)
            {
                TMIBDrawableProxy t = addTMIB(tmib.Key, (int)tmib.DeviceID, tmib.Position, tmib.UnitType);
                // addTMIB returns null for a duplicate key, hence the check; each new TMIB starts
                // visible or hidden according to ShowMoxa or ShowTMIBs.
                if(t != null)
                    t.IsVisible = t.TMIB.UnitType == UnitType.Moxa ? ShowMoxa : ShowTMIBs;
            }
            
            foreach (SensorSettings sensor in tisf.Sensors.Values)
            {
                addSensor(sensor.Key, new Point(sensor.Position.X, sensor.Position.Y), sensor.IsActive, sensor.HMIName);
                // A connection is created only when both sides agree: the sensor names a TMIB (>=
                // 0) that exists in the settings and that TMIB's Sensors list contains the sensor.
                // A one-sided link leaves the sensor unconnected.
                if (sensor.TMIB >= 0 && tisf.TMIBs.ContainsKey(sensor.TMIB) && tisf.TMIBs[sensor.TMIB].Sensors.Contains(sensor.Key))
                {
                    addConnection(sensor.TMIB, sensor.Key);
                }
            }
        }

        #endregion init DMBObjects

        #region add TMIB
        /// <summary>
        /// Convenience overload that takes key, device id, position and unit type from the settings
        /// entry.
        /// </summary>
        public TMIBDrawableProxy addTMIB(TMIBSettings tmib)
        {
            return addTMIB(tmib.Key, (int)tmib.DeviceID, tmib.Position, tmib.UnitType);
        }

        /// <summary>
        /// Returns null without changes when the key already has a proxy. The fill color comes from
        /// the device id, and the position is stored as given; UpdateControls later overwrites it
        /// with the screen position derived from the settings.
        /// </summary>
        public TMIBDrawableProxy addTMIB(int key, int id, Point p, UnitType type)
        {
            if (tmibProxies.ContainsKey(key))
                return null;
            TMIBDrawableProxy proxy = new TMIBDrawableProxy(new SolidBrush(TMEMControl.Settings.getTMIBColor((ushort)id)), type);
            proxy.Key = key;
            proxy.Position = p;
            proxy.TMIB.UnitType = type;
            tmibProxies.Add(key, proxy);
            // The 3D resources are set up before the DPI scaling is applied and before the proxy
            // joins drawables, so it is never rendered uninitialized.
            proxy.initDX3D(TMEMControl);
            proxy.Master_DPIChanged(TMEMControl);
            drawables.Add(proxy);
            TMEMControl.Invalidate();
            return proxy;
        }

        #endregion add TMIB

        #region update TMIB
        /// <summary>
        /// Recolors one TMIB and all its connections from the device id currently in tisf; it does
        /// nothing when either the proxy or the settings entry for the key is missing.
        /// </summary>
        public void updateTMIB(int key)
        {
            if (!tmibProxies.ContainsKey(key) || !tisf.TMIBs.ContainsKey(key))
                return;
            TMIBSettings t = tisf.TMIBs[key];
            TMIBDrawableProxy proxy = tmibProxies[key];
            SolidBrush b = new SolidBrush(TMEMControl.Settings.getTMIBColor(t.DeviceID));
            proxy.TMIB.Color = b;
            
            foreach (int connection in proxy.Connection)
            {
                if (connectionProxies.ContainsKey(connection))
                {
                    connectionProxies[connection].Connection.Color = b.Color;
                }
            }
        }

        #endregion update TMIB

        #region calc sensor displacement

        /// <summary>
        /// Spreads out sensors whose displaced positions lie closer than DISPLACEMENT, greedily in
        /// the dictionary's enumeration order: the first sensor stays put and each later one is
        /// compared with every sensor already processed. Callers reset Displacement first
        /// (UpdateControls does), since the method assigns rather than accumulates.
        /// </summary>
        public void calcSensorDisplacement()
        {
            List<int> processed = new List<int>();
            foreach (var proxyKey in sensorProxies.Keys)
            {
                if (processed.Count == 0)
                {
                    // The first sensor has nothing to collide with, so only its DISPLACE request
                    // is sent.
                    requestDisplacementExecute(sensorProxies[proxyKey]);
                    processed.Add(proxyKey);
                }
                else
                {
                    var proxy = sensorProxies[proxyKey];
                    var displacedPosition = proxy.DisplacedPosition;
                    var overlapCount = 1;
                    var overlapVector = new Vector();
                    bool vectorSettled = false;
                    foreach (var processedKey in processed)
                    {
                        var pd = sensorProxies[processedKey].DisplacedPosition;
                        var diffV = displacedPosition - pd;
                        // Example: processed A at (0,0), current B at (30,0): diffV is (30,0) with
                        // length 30 < 100, the direction becomes (1,0), and B's Displacement is
                        // set to (1,0)*100*1 - (30,0) = (70,0).
                        if (diffV.Length < DISPLACEMENT)
                        {
                            // The push direction is fixed by the first overlap and kept for later
                            // overlaps, so each further overlap only lengthens the push by another
                            // DISPLACEMENT.
                            if (!vectorSettled)
                            {
                                overlapVector = displacedPosition - pd;
                                // Normalizing a zero vector yields NaN components, so two sensors
                                // at exactly the same spot are separated along +x instead.
                                if (overlapVector.Length == 0)
                                    overlapVector = new Vector(1, 0);
                                overlapVector.Normalize();
                                vectorSettled = true;
                            }
                            var displace = overlapVector * DISPLACEMENT * (overlapCount++);
                            displace -= diffV;
                            proxy.Displacement = displace;
                            // Later comparisons use the position after this push, so a sensor
                            // pushed into another processed sensor is pushed further along the
                            // same direction.
                            displacedPosition = proxy.DisplacedPosition;
                        }
                    }
                    processed.Add(proxyKey);
                    requestDisplacementExecute(proxy);
                }
            }
        }

        /// <summary>
        /// Sends a DISPLACE request carrying the sensor key, its undisplaced Position and the
        /// computed Displacement.
        /// </summary>
        private void requestDisplacementExecute(SensorDrawableProxy proxy)
        {
            Data data = new Data(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
            data.Key = proxy.Key;
            data.Action = Action.DISPLACE;
            data.At = proxy.Position;
            data.Displacement = proxy.Displacement;
            RequestExecute(data);
        }

        #endregion

        #region add,update and remove sensor

        /// <summary>
        /// Creates or updates the sensor proxy for id; an id of -1 is ignored. A repeated id reuses
        /// the existing proxy, and the Contains check keeps it from being added to drawables twice.
        /// </summary>
        public void addSensor(int id, Point p, bool isActive, string name)
        {
            if (id == -1)
                return;
            if (!sensorProxies.ContainsKey(id))
                sensorProxies.Add(id, new SensorDrawableProxy());
            SensorDrawableProxy sensor = sensorProxies[id];
            sensor.Key = id;
            sensor.Position = p;
            sensor.IsActive = isActive;
            sensor.Sensor.SensorName = name;
            if (!drawables.Contains(sensor))
                drawables.Add(sensor);
            TMEMControl.Invalidate();
        }
        #endregion

        #region add and remove  connection

        /// <summary>
        /// Links an existing TMIB proxy and sensor proxy with a new connection proxy; it does
        /// nothing if either side is missing. The key is one above the current maximum, e.g.
        /// existing keys {0, 2} give 3, and 0 for an empty map.
        /// </summary>
        public void addConnection(int tmibKey, int sensorKey)
        {
            if (!tmibProxies.ContainsKey(tmibKey) || !sensorProxies.ContainsKey(sensorKey))
                return;
            int key = connectionProxies.Count == 0 ? 0 : connectionProxies.Keys.Max() + 1;
            if(connectionProxies.ContainsKey(key))
                return;
            // Stops when the sensor's current connection key is already listed on this TMIB, i.e.
            // the pair is already linked.
            if (tmibProxies[tmibKey].Connection.Contains(sensorProxies[sensorKey].Connection))
                return;
            ConnectionDrawableProxy proxy = new ConnectionDrawableProxy();
            proxy.Key = key;
            proxy.TMIB = tmibKey;
            proxy.Sensor = sensorKey;
            proxy.Connection.Start.Position = tmibProxies[tmibKey].Position;
            proxy.Connection.End.Position = sensorProxies[sensorKey].Position;
            // Falls back to the error color when the TMIB's brush is not a SolidBrush.
            proxy.Connection.Color = (tmibProxies[tmibKey].TMIB.Color as SolidBrush)?.Color ?? EMCONSTS.PROXY_TEXT_COLOR_ERROR;
            proxy.Connection.State = sensorProxies[sensorKey].IsActive
                                                 ? ConnectionDrawable.ConnectionDrawableStates.NORMAL
                                                 : ConnectionDrawable.ConnectionDrawableStates.DICONNECTED;
            // Both sides record the link: the TMIB gets the connection and sensor keys, and the
            // sensor gets the connection and TMIB keys plus the TMIB's brush.
            tmibProxies[tmibKey].Connection.Add(key);
            tmibProxies[tmibKey].Sensors.Add(sensorKey);
            sensorProxies[sensorKey].Connection = key;
            sensorProxies[sensorKey].TMIB = tmibKey;
            sensorProxies[sensorKey].Sensor.Color = tmibProxies[tmibKey].TMIB.Color;
            proxy.initDX3D(TMEMControl);
            connectionProxies.Add(key, proxy);
            drawables.Add(proxy);
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Removes the connection that the sensor currently points to; tmibKey only selects which
        /// TMIB lists are cleaned. It does nothing when the sensor has no connection in the map,
        /// e.g. Connection is -1.
        /// </summary>
        public void removeConnection(int tmibKey, int sensorKey)
        {
            if (!tmibProxies.ContainsKey(tmibKey) || !sensorProxies.ContainsKey(sensorKey))
                return;
            TMIBDrawableProxy t = tmibProxies[tmibKey];
            SensorDrawableProxy s = sensorProxies[sensorKey];
            int key = s.Connection;
            if (!connectionProxies.ContainsKey(key))
                return;
            s.Connection = -1;
            s.TMIB = -1;
            s.Sensor.Color = EMCONSTS.PROXY_TEXT_BRUSH_UNDEFINED;
            // The proxy is removed from drawables and deinitialized while it is still reachable by
            // key, and it is dropped from the map last.
            t.Sensors.Remove(connectionProxies[key].Sensor);
            t.Connection.Remove(key);
            drawables.Remove(connectionProxies[key]);
            connectionProxies[key].deInitDX3D(TMEMControl);
            connectionProxies.Remove(key);
            TMEMControl.Invalidate();
        }

        #endregion

        #region remove TMIB
        /// <summary>
        /// Unlinks every sensor of the TMIB and deletes all of its connections, including a
        /// provisional one being drawn, since doubleclickTMIB also lists that key here.
        /// </summary>
        public void removeTMIB(int key)
        {
            if (!tmibProxies.ContainsKey(key))
                return;
            TMIBDrawableProxy proxy = tmibProxies[key];
            foreach (int sensorKey in proxy.Sensors)
            {
                sensorProxies[sensorKey].TMIB = -1;
                sensorProxies[sensorKey].Connection = -1;
                sensorProxies[sensorKey].Sensor.Color = EMCONSTS.PROXY_TEXT_BRUSH_UNDEFINED;
            }
            foreach (int connectionKey in proxy.Connection)
            {
                ConnectionDrawableProxy connection = connectionProxies[connectionKey];
                connection.deInitDX3D(TMEMControl);
                connectionProxies.Remove(connectionKey);
                drawables.Remove(connection);
            }
            proxy.deInitDX3D(TMEMControl);
            proxy.Sensors.Clear();
            proxy.Connection.Clear();
            tmibProxies.Remove(key);
            drawables.Remove(proxy);
        }
        #endregion

        #region Set TMIB active =====================================================================================================================

        /// <summary>
        /// Sets the state of all of the TMIB's connections and its visibility from isActive; this
        /// visibility is set independently of ShowTMIBs and ShowMoxa. isDirty makes the proxy be
        /// redrawn.
        /// </summary>
        public void SetTMIBActive(int tmibKey, bool isActive)
        {
            if (!tmibProxies.ContainsKey(tmibKey))
                return;
            foreach (int connectionKey in tmibProxies[tmibKey].Connection)
            {
                if (connectionProxies.ContainsKey(connectionKey))
                {
                    connectionProxies[connectionKey].Connection.State = isActive ? ConnectionDrawable.ConnectionDrawableStates.NORMAL
                                                                                 : ConnectionDrawable.ConnectionDrawableStates.DICONNECTED;
                }
            }
            tmibProxies[tmibKey].IsVisible = isActive;
            tmibProxies[tmibKey].isDirty = true;
        }

        /// <summary>
        /// The sensor's IsActive is updated even when it has no connection; only the connection
        /// state update is skipped in that case.
        /// </summary>
        public void SetConnectionActive(int sensorKey, bool isActive)
        {
            if (!sensorProxies.ContainsKey(sensorKey))
                return;
            int connection = sensorProxies[sensorKey].Connection;
            sensorProxies[sensorKey].IsActive = isActive;
            if (!connectionProxies.ContainsKey(connection))
                return;
            connectionProxies[connection].Connection.State = isActive ? ConnectionDrawable.ConnectionDrawableStates.NORMAL
                                                                 : ConnectionDrawable.ConnectionDrawableStates.DICONNECTED;
        }
        #endregion

        #region clear
        /// <summary>
        /// Deinitializes each proxy, takes it out of drawables and empties the three maps; used by
        /// initTMIBProxies before rebuilding.
        /// </summary>
        public void clear()
        {
            foreach (var tmib in tmibProxies.Values)
            {
                tmib.deInitDX3D(TMEMControl);
                if(drawables.Contains(tmib))
                    drawables.Remove(tmib);
            }
            tmibProxies.Clear();
            
            foreach (var sensor in sensorProxies.Values)
            {
                sensor.deInitDX3D(TMEMControl);
                if(drawables.Contains(sensor))
                    drawables.Remove(sensor);
            }
            sensorProxies.Clear();
            
            foreach (var connection in connectionProxies.Values)
            {
                connection.deInitDX3D(TMEMControl);
                if(drawables.Contains(connection))
                    drawables.Remove(connection);
            }
            connectionProxies.Clear();
            TMEMControl.Invalidate();
        }
        #endregion

        #region refresh unit types

        /// <summary>
        /// Copies the unit type from tisf to each TMIB proxy that still has a settings entry;
        /// visibility is not recomputed here.
        /// </summary>
        public void RefreshTMIBUnitTypes()
        {
            foreach (int key in tmibProxies.Keys)
            {
                if (tisf.TMIBs.ContainsKey(key))
                {
                    TMIBSettings tmib = tisf.TMIBs[key];
                    tmibProxies[key].TMIB.UnitType = tmib.UnitType;
                }
            }
        }

        #endregion
        #region Master DPI Changed

        /// <summary>
        /// Reconciles the proxies with tisf. Keys are copied with ToList before removeTMIB and
        /// addTMIB change the dictionary, since changing a dictionary while enumerating it throws.
        /// </summary>
        protected override void UpdateControls()
        {
            if (tisf == null)
                return;

            foreach (var obsolete in tmibProxies.Keys.Where(a => !tisf.TMIBs.ContainsKey(a)).ToList())
            {
                removeTMIB(obsolete);
            }

            foreach (var newTMIB in tisf.TMIBs.Values.Where(a => !tmibProxies.ContainsKey(a.Key)).ToList())
            {
                addTMIB(newTMIB);
            }
            
            // Settings positions are world coordinates and are converted to screen coordinates for
            // drawing.
            foreach (int key in tmibProxies.Keys)
            {
                if (tisf.TMIBs.ContainsKey(key))
                {
                    TMIBSettings tmib = tisf.TMIBs[key];
                    tmibProxies[key].TMIB.UnitType = tmib.UnitType;
                    tmibProxies[key].Position = TMEMControl.WorldToScreen(new Point(tmib.Position.X, tmib.Position.Y));
                }
            }
            // Only sensors that already have a proxy are updated here; settings sensors without a
            // proxy are not added.
            foreach (var key in sensorProxies.Keys)
            {
                if (tisf.Sensors.ContainsKey(key))
                {
                    SensorSettings sensor = tisf.Sensors[key];
                    SensorDrawableProxy sp = sensorProxies[key];
                    // When the sensor was moved to another TMIB, the old link is dropped and the
                    // new one made, e.g. from TMIB 2 to 5; with the old TMIB at -1
                    // removeConnection returns early, and with the new one at -1 no link is made.
                    if (sp.TMIB != sensor.TMIB)
                    {
                        removeConnection(sp.TMIB, sensor.Key);
                        if (sensor.TMIB != -1)
                        {
                            addConnection(sensor.TMIB, sensor.Key);
                        }
                    }
                    sp.Position = TMEMControl.WorldToScreen(new Point(sensor.Position.X, sensor.Position.Y));
                    // Displacement is reset so that calcSensorDisplacement below starts from the
                    // raw screen positions.
                    sp.Displacement = new Vector();
                    sp.IsActive = sensor.IsActive;
                }
            }
            
            calcSensorDisplacement();
            
            // Runs after the displacement pass so that connection ends point at the displaced
            // sensor positions, while starts use the TMIB positions.
            foreach (var proxy in connectionProxies.Values)
            {
                if (tmibProxies.ContainsKey(proxy.TMIB))
                {
                    proxy.Connection.Start.Position = tmibProxies[proxy.TMIB].Position;
                }
                if (sensorProxies.ContainsKey(proxy.Sensor))
                {
                    proxy.Connection.End.Position = sensorProxies[proxy.Sensor].DisplacedPosition;
                    proxy.Connection.State = sensorProxies[proxy.Sensor].IsActive
                                                 ? ConnectionDrawable.ConnectionDrawableStates.NORMAL
                                                 : ConnectionDrawable.ConnectionDrawableStates.DICONNECTED;
                }
            }
        }

        /// <summary>
        /// TMIB proxies rescale themselves at once, while sensor and connection proxies are only
        /// marked dirty; the base handler runs last.
        /// </summary>
        protected override void Master_DPIChanged(object sender, EventArgs e)
        {
            foreach (TMIBDrawableProxy proxy in tmibProxies.Values)
            {
                proxy.Master_DPIChanged(TMEMControl);
            }
            foreach (var proxy in sensorProxies.Values)
            {
                proxy.isDirty = true;
            }
            foreach (var proxy in connectionProxies.Values)
            {
                proxy.isDirty = true;
            }
            base.Master_DPIChanged(sender, e);
        }
        #endregion Master DPI Changed

        #region Mouse Help

        public override bool MouseHelpActive { get { return true; } }

        /// <summary>
        /// Returns gesture-to-help-text pairs for the item under the cursor, or null when nothing
        /// is hit. A TMIB hit wins over a connection hit, and Moxa units get their own remove and
        /// connect texts.
        /// </summary>
        public override IDictionary<string, string> HelpMouseDown(System.Drawing.Point at)
        {
            Point p = new Point(at.X, at.Y);
            int key = -1;
            bool isMoxa = false;
            foreach (int tkey in tmibProxies.Keys)
            {
                int code = tmibProxies[tkey].getHit(p, TMEMControl);
                // isMoxa is rewritten on each iteration, but the loop breaks on the first hit, so
                // after a hit it describes the hit unit.
                if (tmibProxies[tkey].TMIB.UnitType.ToString() == "Moxa")
                {
                    isMoxa = true;
                }
                else
                {
                    isMoxa = false;
                }
                if (code > -1)
                {
                    // Only the sign of the hit code is used below, to tell hit from miss.
                    key = code;
                    break;
                }
            }
            int ckey = -1;
            foreach (ConnectionDrawableProxy proxy in connectionProxies.Values)
            {
                int code = proxy.getHit(p, TMEMControl);
                if (code > -1)
                {
                    ckey = code;
                    break;
                }
            }

            if (key < 0 && ckey < 0)
                return null;
            if (key >= 0)
            {
                if (isMoxa)
                {
                    // at a Moxa
                    Dictionary<string, string> ret = new Dictionary<string, string>();
                    string key0 = string.Format("{0} {1}", Resources.KeyStr_MouseMiddle, Resources.KeyStr_Click);
                    ret[key0] = string.Empty;
                    string key1 = string.Format("{0} {1} {2}", Resources.KeyStr_MouseLeft, Resources.KeyStr_Ctrl, Resources.KeyStr_Alt);
                    ret[key1] = Properties.Resources.MHelp_MoxaRemove;
                    string key3 = string.Format("{0} {1} {2} {3} {4}",
                        Resources.KeyStr_MouseLeft, Resources.KeyStr_DoubleClick, Resources.KeyStr_Drag, Resources.KeyStr_MouseLeft, Resources.KeyStr_DoubleClick);
                    ret[key3] = Properties.Resources.MHelp_MoxaConnection;
                    string key4 = string.Format("{0} {1}", Resources.KeyStr_MouseLeft, Resources.KeyStr_Drag);
                    ret[key4] = Properties.Resources.MHelp_DragPane;
                    return ret;
                }
                else
                {
                    // at a TMIB
                    Dictionary<string, string> ret = new Dictionary<string, string>();
                    // TMIB:
                    string key4 = string.Format("{0} {1}", Resources.KeyStr_MouseMiddle, Resources.KeyStr_Click);
                    ret[key4] = string.Empty;
                    string key1 = string.Format("{0} {1} {2}", Resources.KeyStr_MouseLeft, Resources.KeyStr_Ctrl, Resources.KeyStr_Alt);
                    ret[key1] = Properties.Resources.MHelp_TMIBRemove;
                    string key3 = string.Format("{0} {1} {2} {3} {4}",
                        Resources.KeyStr_MouseLeft, Resources.KeyStr_DoubleClick, Resources.KeyStr_Drag, Resources.KeyStr_MouseLeft, Resources.KeyStr_DoubleClick);
                    ret[key3] = Properties.Resources.MHelp_TMIBConnection;
                    string key0 = string.Format("{0} {1}", Resources.KeyStr_MouseLeft, Resources.KeyStr_Drag);
                    ret[key0] = Properties.Resources.MHelp_DragPane;
                    return ret;
                }
            } else if (ckey >= 0)
            {
                // at a Connection
                var ret = new Dictionary<string, string>();
                string key0 = string.Format("{0} {1}", Resources.KeyStr_MouseMiddle, Resources.KeyStr_Click);
                ret[key0] = string.Empty;
                string key1 = string.Format("{0} {1} {2}", Resources.KeyStr_MouseLeft, Resources.KeyStr_Ctrl, Resources.KeyStr_Alt);
                ret[key1] = Properties.Resources.MHelp_TMIBConnectionRemove;
                string key2 = string.Format("{0} {1}", Resources.KeyStr_MouseLeft, Resources.KeyStr_DoubleClick);
                ret[key2] = Properties.Resources.MHelp_TMIBConnectionActivate;
                return ret;
            }
            return null;
        }

        #endregion Mouse Help

        #region Control Handling
        /// <summary>
        /// Hit-tests TMIBs, sensors and connections, keeping the first hit in each, and then picks
        /// one handler. Anything not handled here goes to the base handler.
        /// </summary>
        public override bool HandleMouseDown(MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            int tmibKey = -1;
            int hitCode = -1;
            foreach (int key in tmibProxies.Keys)
            {
                int code = tmibProxies[key].getHit(p, TMEMControl);
                if (code > -1)
                {
                    hitCode = code;
                    tmibKey = key;
                    break;
                }
            }

            int sensorKey = -1;
            foreach (int skey in sensorProxies.Keys)
            {
                int code = sensorProxies[skey].getHit(p, TMEMControl);
                if (code > -1)
                {
                    sensorKey = code;
                    break;
                }
            }

            int connectionKey = -1;
            int connectionCodeKey = -1;
            foreach (ConnectionDrawableProxy proxy in connectionProxies.Values)
            {
                int code = proxy.getHit(p, TMEMControl);
                if (code > -1)
                {
                    connectionKey = code;
                    connectionCodeKey = proxy.Key;
                    break;
                }
            }

            if (isRemoveEvent(e))
            {
                // While a connection is being drawn, a remove click cancels it only on empty space
                // (no TMIB and no sensor hit); otherwise it falls through to the base handler.
                if (isCurrentlyDrawingConnection)
                {
                    if (hitCode < 0 && sensorKey < 0)
                    {
                        return mouseDownRightNoHit(e);
                    }
                }
                else
                {
                    // When both are hit, removing the TMIB wins over removing the connection.
                    if (hitCode > -1)
                    {
                        return mouseDownTMIBHitRight(e, tmibKey, hitCode);
                    }
                    if (connectionKey > -1)
                    {
                        return mouseDownConnectionHit(e, p, connectionCodeKey);
                    }
                }
            }
            else if (e.Button == MouseButtons.Left && hitCode > -1)
            {
                return mouseDownTMIBHitLeft(e, hitCode, tmibKey, p);
            }

            return base.HandleMouseDown(e);
        }

        #region handle mouse down

        /// <summary>
        /// handle clicking on a tmib -> fetch event message for editor
        /// </summary>
        /// <param name="e"></param>
        /// <param name="hitCode"></param>
        /// <param name="tmibKey">key of tmib in tmibProxies</param>
        /// <param name="at"></param>
        /// <returns></returns>
        private bool mouseDownTMIBHitLeft(MouseEventArgs e, int hitCode, int tmibKey,  Point at)
        {
            // Only in edit mode does the click arm dragging of this TMIB in HandleMouseMove; the
            // FETCH request is sent in either mode.
            if (IsEditEnabled)
            {
                movingHotSpot = tmibKey;
            }
            Data data = new Data(e);
            data.Action = Action.FETCH;
            data.At = CoordTrafo.ScreenToWorld(at);
            data.Key = tmibKey;
            RequestExecute(data);
            return true;
        }

        /// <summary>
        /// handle right clicking on a tmib -> remove tmib from collection (only in editor)
        /// </summary>
        /// <param name="e"></param>
        /// <param name="tmibKey"></param>
        /// <param name="hitCode"></param>
        /// <returns></returns>
        private bool mouseDownTMIBHitRight(MouseEventArgs e, int tmibKey, int hitCode)
        {
            // Only sends the REMOVE request and clears the drag target; the proxy itself goes away
            // in UpdateControls once the key is no longer in tisf.TMIBs.
            if (!IsEditEnabled)
                return false;
            Data data = new Data(e);
            data.Action = Action.REMOVE;
            data.Key = tmibKey;
            RequestExecute(data);
            TMEMControl.Invalidate();
            movingHotSpot = ControlPoint.NoHit;
            return true;
        }

        /// <summary>
        /// handle clicking on a sensor -> build up connection (editor mode only)
        /// </summary>
        /// <param name="e"></param>
        /// <param name="sensorKey"></param>
        /// <returns></returns>
        private bool mouseDownSensorHit(MouseEventArgs e, int sensorKey)
        {
            // Completes the connection being drawn only when one exists, the sensor exists and is
            // unconnected, tisf accepts the key, and the unit types may be connected. A TMIB
            // missing from the settings is checked as unit type -1.
            if (drawTMIBID < 0 || !sensorProxies.ContainsKey(sensorKey) || sensorProxies[sensorKey].Connection >= 0 ||
                !connectionProxies.ContainsKey(drawConnectionID) || !tisf.validSensorKey(sensorKey))
                return false;
            UnitType unitType = tisf.TMIBs.ContainsKey(drawTMIBID) ? tisf.TMIBs[drawTMIBID].UnitType : unchecked((UnitType)(-1));
            if (!UnitConnections.canConnectUnit2TMIB(unitType, tisf.Sensors[sensorKey].UnitType))
                return false;
            ConnectionDrawableProxy proxy = connectionProxies[drawConnectionID];
            SimpleCircle end = proxy.Connection.End;
            if (end == null)
                return false;
            // The provisional proxy is reused: its end snaps to the sensor and it takes the TMIB
            // color and the sensor's active state. The TMIB already lists the connection key from
            // doubleclickTMIB, so only the sensor key is added.
            isCurrentlyDrawingConnection = false;
            end.Position = sensorProxies[sensorKey].Position;
            sensorProxies[sensorKey].Sensor.Color = tmibProxies[drawTMIBID].TMIB.Color;
            proxy.Sensor = sensorKey;
            proxy.Connection.State = sensorProxies[sensorKey].IsActive
                                         ? ConnectionDrawable.ConnectionDrawableStates.NORMAL
                                         : ConnectionDrawable.ConnectionDrawableStates.DICONNECTED;
            sensorProxies[sensorKey].Connection = proxy.Key;
            sensorProxies[sensorKey].TMIB = drawTMIBID;
            tmibProxies[drawTMIBID].Sensors.Add(sensorKey);
            Data data = new Data(e);
            data.Action = Action.CONNECT;
            data.Key = drawTMIBID;
            data.SensorKey = sensorKey;
            RequestExecute(data);
            // Clears the draw state after the CONNECT request so that the next double-click on a
            // TMIB starts a new connection.
            drawTMIBID = -1;
            drawConnectionID = -1;
            TMEMControl.Invalidate();

            return true;
        }

        /// <summary>
        /// handle clicking on a connection -> editor specific. remove connection
        /// </summary>
        /// <param name="e"></param>
        /// <param name="at"></param>
        /// <param name="connectionKey"></param>
        /// <returns></returns>
        private bool mouseDownConnectionHit(MouseEventArgs e, Point at, int connectionKey)
        {
            // Sends DISCONNECT and then removes the link locally at once, unlike TMIB removal;
            // connectionKey here is the proxy key, not the hit code.
            if (!IsEditEnabled || !connectionProxies.ContainsKey(connectionKey))
                return false;
            ConnectionDrawableProxy proxy = connectionProxies[connectionKey];
            Data data = new Data(e);
            data.Action = Action.DISCONNECT;
            data.Key = proxy.TMIB;
            data.SensorKey = proxy.Sensor;
            RequestExecute(data);
            removeConnection(proxy.TMIB, proxy.Sensor);
            TMEMControl.Invalidate();

            return true;
        }

        /// <summary>
        /// handle clicking on background -> cancel tmib connecting state
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool mouseDownRightNoHit(MouseEventArgs e)
        {
            return cancelDrawConnection();
        }
        #endregion mouse down

        #region handle mouse move

        /// <summary>
        /// While drawing with no drag target, the free end follows the cursor. Otherwise a
        /// left-button move in edit mode drags the TMIB chosen in mouseDownTMIBHitLeft and sends a
        /// MOVE in world coordinates on every move event.
        /// </summary>
        public override bool HandleMouseMove(MouseEventArgs e)
        {
            if (ControlPoint.NoHit == movingHotSpot && isCurrentlyDrawingConnection)
            {
                if (drawTMIBID < 0 || !connectionProxies.ContainsKey(drawConnectionID))
                    return false;
                SimpleCircle end = connectionProxies[drawConnectionID].Connection.End;
                if (end == null)
                    return false;
                end.Position = new Point(e.X, e.Y);
                TMEMControl.Invalidate();
                return true;
            }

            if (e.Button == MouseButtons.Left)
            {
                if (!IsEditEnabled || !tmibProxies.ContainsKey(movingHotSpot))
                    return false;
                tmibProxies[movingHotSpot].Position = new Point(e.X, e.Y);
                Data data = new Data(e);
                data.Action = Action.MOVE;
                data.At = CoordTrafo.ScreenToWorld(tmibProxies[movingHotSpot].Position);
                data.Key = movingHotSpot;
                RequestExecute(data);
                TMEMControl.Invalidate();
                return true;
            }

            return false;
        }
        #endregion mouse move

        #region handle mouse up
        public override bool HandleMouseUp(MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            // Refreshes the hover proxy's hit state at the release point before the base handler
            // runs.
            TMEMControl.MouseHoverProxy.getHit(p, TMEMControl);

            return base.HandleMouseUp(e);
        }

        #endregion handle mouse up

        #region handle mouse double click

        /// <summary>
        /// Edit mode only. While drawing, a double-click on a sensor completes the connection;
        /// otherwise a TMIB hit starts a new connection and wins over toggling a connection's
        /// active state.
        /// </summary>
        public override bool HandleMouseDoubleClick(MouseEventArgs e)
        {
            if (!IsEditEnabled)
                return false;
            Point p = new Point(e.X, e.Y);
            int tmibKey = -1;
            int sensorKey = -1;
            int connectionKey = -1;
            foreach (int key in tmibProxies.Keys)
            {
                if (tmibProxies[key].getHit(p, TMEMControl) > -1)
                {
                    tmibKey = key;
                    break;
                }
            }

            int sensorCode = -1;
            sensorKey = -1;
            foreach (int key in sensorProxies.Keys)
            {
                int code = sensorProxies[key].getHit(p, TMEMControl);
                if (code > -1)
                {
                    sensorCode = code;
                    sensorKey = key;
                    break;
                }
            }

            foreach (int key in connectionProxies.Keys)
            {
                if (connectionProxies[key].getHit(p, TMEMControl) > -1)
                {
                    connectionKey = key;
                    break;
                }
            }


            if (e.Button == MouseButtons.Left)
            {
                if (isCurrentlyDrawingConnection)
                {
                    if (sensorCode > -1)
                    {
                        return mouseDownSensorHit(e, sensorKey);
                    }
                }
                else
                {
                    if (tmibKey != -1)
                    {
                        return doubleclickTMIB(tmibKey, p);
                    }
                    if (connectionKey != -1)
                    {
                        return doubleclickConnection(connectionKey, e);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts drawing a connection from a TMIB, refused once the TMIB already has 4 connections
        /// (the count includes a provisional one). The new proxy is registered on the TMIB and in
        /// drawables at once, so cancelDrawConnection or removeTMIB must clean it up.
        /// </summary>
        private bool doubleclickTMIB(int tmibKey, Point at)
        {
            if (!tmibProxies.ContainsKey(tmibKey) || tmibProxies[tmibKey].Connection.Count == 4)
                return false;
            isCurrentlyDrawingConnection = true;
            movingHotSpot = tmibKey;
            // Same key scheme as addConnection: one above the current maximum, or 0 when there are
            // none.
            int key = connectionProxies.Count == 0 ? 0 : connectionProxies.Keys.Max() + 1;
            ConnectionDrawableProxy proxy = new ConnectionDrawableProxy();
            proxy.Key = key;
            proxy.TMIB = tmibKey;
            proxy.Connection.Start.Position = tmibProxies[tmibKey].Position;
            proxy.Connection.End.Position = at;
            proxy.Connection.Color = (tmibProxies[tmibKey].TMIB.Color as SolidBrush)?.Color ?? EMCONSTS.PROXY_TEXT_COLOR_ERROR;
            tmibProxies[tmibKey].Connection.Add(key);
            connectionProxies.Add(key, proxy);
            drawables.Add(proxy);
            proxy.initDX3D(TMEMControl);
            drawTMIBID = tmibKey;
            drawConnectionID = key;
            return true;
        }

        /// <summary>
        /// Flips both the connection drawable and the sensor's IsActive, then sends TOGGLE_ACTIVE
        /// with the TMIB and sensor keys so the settings can follow.
        /// </summary>
        private bool doubleclickConnection(int key, MouseEventArgs e)
        {
            connectionProxies[key].toggleConnection();
            int skey = connectionProxies[key].Sensor;
            int tmibKey = connectionProxies[key].TMIB;
            sensorProxies[skey].IsActive = !sensorProxies[skey].IsActive;
            Data data = new Data(e);
            data.Action = Action.TOGGLE_ACTIVE;
            data.Key = tmibKey;
            data.SensorKey = skey;
            RequestExecute(data);
            TMEMControl.Invalidate();
            return true;
        }

        #endregion hanele mouse double click

        #region handle key down

        /// <summary>
        /// Escape cancels only while a connection is being drawn; other keys are left unhandled.
        /// </summary>
        public override bool HandleKeyDown(KeyEventArgs e)
        {
            if (isCurrentlyDrawingConnection && e.KeyCode == Keys.Escape)
                return cancelDrawConnection();
            return false;
        }

        #endregion handle key down

        #region handle event

        /// <summary>
        /// Reacts only to the four ColorComHub color properties of TMEMConfiguratorSettings and
        /// recolors every TMIB, sensor and connection from the device id. When tisf has no entry,
        /// the key itself is cast to ushort; a sensor whose TMIB is -1 gives id 65535 under
        /// unchecked conversion.
        /// </summary>
        private void TMEMControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            
            if(sender is TMEMConfiguratorSettings && EventHelper.IsProperty(e, "ColorComHub_1", "ColorComHub_2", "ColorComHub_3", "ColorComHub_4"))
            {
                foreach (var proxy in tmibProxies.Values)
                {
                    ushort id = tisf != null && tisf.TMIBs.ContainsKey(proxy.Key) ? (ushort)tisf.TMIBs[proxy.Key].DeviceID : (ushort)proxy.Key;
                    proxy.TMIB.Color = new SolidBrush(TMEMControl.Settings.getTMIBColor(id));
                }
                foreach (var proxy in sensorProxies.Values)
                {
                    proxy.Sensor.Color = new SolidBrush(TMEMControl.Settings.getTMIBColor(tisf != null && tisf.TMIBs.ContainsKey(proxy.TMIB) ? tisf.TMIBs[proxy.TMIB].DeviceID : (ushort)proxy.TMIB));
                }
                foreach (var proxy in connectionProxies.Values)
                {
                    proxy.Connection.Color = TMEMControl.Settings.getTMIBColor(tisf != null && tisf.TMIBs.ContainsKey(proxy.TMIB) ? tisf.TMIBs[proxy.TMIB].DeviceID : (ushort)proxy.TMIB);
                }
                TMEMControl.Invalidate();
            }
        }
        #endregion

        #endregion Control Handling

        #region helper

        /// <summary>
        /// Returns the first non-negative hit code in the list, or -1 when nothing is hit or the
        /// list is empty.
        /// </summary>
        private int getHitCodeFromCollection(List<IHitTest> d, Point at)
        {
            int hitCode = -1;
            foreach (IHitTest x in d)
            {
                hitCode = x.getHit(at, TMEMControl);
                if (hitCode > -1)
                    break;

            }
            return hitCode;
        }

        /// <summary>
        /// Discards the provisional connection: it is deinitialized, taken off its TMIB, out of the
        /// map and out of drawables, and the draw state is reset. It returns false when nothing is
        /// being drawn, so the caller reports the event as not handled.
        /// </summary>
        private bool cancelDrawConnection()
        {
            if (drawTMIBID < 0 || !connectionProxies.ContainsKey(drawConnectionID))
                return false;
            ConnectionDrawableProxy proxy = connectionProxies[drawConnectionID];
            proxy.deInitDX3D(TMEMControl);
            tmibProxies[proxy.TMIB].Connection.Remove(drawConnectionID);
            connectionProxies.Remove(drawConnectionID);
            drawables.Remove(proxy);
            isCurrentlyDrawingConnection = false;
            drawTMIBID = -1;
            drawConnectionID = -1;
            TMEMControl.Invalidate();
            return true;
        }
        #endregion helper
    }
}
