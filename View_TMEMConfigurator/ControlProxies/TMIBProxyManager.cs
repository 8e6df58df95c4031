/*
 * Keeps the unit-editing layer of the configurator view in step with the settings. It owns the
 * add, select and connection proxies on the form's MDXControl, turns their Execute callbacks into
 * changes made through Master, and reports each change through its events. Init registers the
 * proxies with the control and Deinit takes them out again. The add proxy is shown only while the
 * TMIB count is below MaxTMIBNumber, and RefreshAddCtrl rechecks this after every add or remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Generic.ControlProxies;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using System.Windows;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;


namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class TMIBProxyManager : IDisposable
    {
        private View_TMEMConfigurator Master { get; set; }
        public TMIBAddProxy TMIBAddCtrl { get; private set; }
        public TMIBSelectProxy TMIBSelectCtrl { get; private set; }
        public ConnectionProxy ConnectionCtrl { get; private set; }
        /// <summary>
        /// Arguments are the TMIB key, the sensor key and whether the pair is now connected.
        /// </summary>
        public event EventHandler<Tuple<int, int, bool>> ConnectionChanged;
        /// <summary>
        /// Arguments are the TMIB key, then true when the unit was added or false when it was
        /// removed.
        /// </summary>
        public event EventHandler<Tuple<int, bool>> TMIBChanged;
        public event EventHandler TopologyChanged;
        public event EventHandler<TMIBSettings> SelectionChanged;
        /// <summary>
        /// Carries only the sensor key; working out the new active state is left to the handler.
        /// </summary>
        public event EventHandler<int> IsActiveChanged;

        public TMIBProxyManager(View_TMEMConfigurator master)
        {
            this.Master = master;

            // Only the add and select proxies get Execute handlers; the connection proxy is driven
            // from here by direct calls.
            this.TMIBSelectCtrl = new TMIBSelectProxy(Master.form.MDXControl);
            this.TMIBSelectCtrl.Visible = true;
            this.TMIBSelectCtrl.Active = true;
            this.TMIBSelectCtrl.Execute += TMIBSelectCtrl_Execute;

            this.TMIBAddCtrl = new TMIBAddProxy(Master.form.MDXControl);
            this.TMIBAddCtrl.Visible = true;
            this.TMIBAddCtrl.Active = true;
            this.TMIBAddCtrl.Execute += new HMIExecutionHandler(TMIBAddCtrl_Execute);

            ConnectionCtrl = new ConnectionProxy(Master.form.MDXControl);
            ConnectionCtrl.Active = true;
            ConnectionCtrl.Visible = true;

        }

        public void Init(bool isEditable,bool showTMIB, bool showMoxa)
        {
            // When the ProtectionHelper check is true, Init returns before anything is registered,
            // so no proxy is added to the control.
            if (ProtectionHelper.Instance.IsSyvilinCustomer()) return;
            this.TMIBAddCtrl.ShowTMIB = showTMIB;
            this.TMIBAddCtrl.ShowMoxa = showMoxa;

            // In SuperEasyMode the select proxy's show flags come from settings.ShowTMIBDrawing
            // and ignore the arguments; the add proxy always uses the arguments.
            if (Master.settings.TISF.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
            {
                this.TMIBSelectCtrl.ShowTMIBs = Master.settings.ShowTMIBDrawing;
                this.TMIBSelectCtrl.ShowMoxa = Master.settings.ShowTMIBDrawing;
            }
            else
            {
                this.TMIBSelectCtrl.ShowTMIBs = showTMIB;
                this.TMIBSelectCtrl.ShowMoxa = showMoxa;
            }               

            // The proxies for existing units are built from the TISF settings before
            // TopologyChanged fires.
            TMIBSelectCtrl.initTMIBProxies(Master.settings.TISF);

            if(TopologyChanged!=null)
                TopologyChanged(this, new EventArgs());

            TMIBSelectCtrl.IsEditEnabled = isEditable;
            
            this.TMIBSelectCtrl.initDX3D(Master.form.MDXControl);
            Master.form.MDXControl.HMIControls.Add(TMIBSelectCtrl);
            // The add proxy is registered only in edit mode, and then through RefreshAddCtrl, so
            // it stays off the control when the unit limit is already reached.
            if (isEditable)
            {
                this.TMIBAddCtrl.Reset();
                RefreshAddCtrl();
            }

            Master.form.MDXControl.HMIControls.Add(ConnectionCtrl);
            // Unknown serials are shown only in EasyMode; OffsetBox is set when either unit kind
            // is shown.
            ConnectionCtrl.IsUnknownSerialVisible = Master.settings.TISF.Configuration.workingMode == TISFConfiguration.WorkingMode.EasyMode;
            ConnectionCtrl.OffsetBox = showMoxa | showTMIB;
            ConnectionCtrl.initDX3D(Master.form.MDXControl);

            Master.form.MDXControl.Invalidate();
        }

        public void RefreshAddCtrl()
        {
            // Example: with MaxTMIBNumber 4, a fourth unit takes the add proxy off the control;
            // removing one leaves 3 and puts it back, re-initialized and reset. The Contains check
            // stops a second registration.
            if(Master.settings.TISF.TMIBs.Count >= Master.settings.TISFConfiguration.MaxTMIBNumber)
            {
                if (null != this.TMIBAddCtrl)
                {
                    this.TMIBAddCtrl.deInitDX3D(Master.form.MDXControl);
                    Master.form.MDXControl.HMIControls.Remove(this.TMIBAddCtrl);
                }
            }
            else 
            {
                if(!Master.form.MDXControl.HMIControls.Contains(this.TMIBAddCtrl) && null != this.TMIBAddCtrl)
                {
                    this.TMIBAddCtrl.initDX3D(Master.form.MDXControl);
                    this.TMIBAddCtrl.Reset();
                    Master.form.MDXControl.HMIControls.Add(this.TMIBAddCtrl);
                }
            }
        }

        public void Deinit()
        {
            // Each proxy is first taken out of HMIControls and then has its DX3D resources
            // released; the Execute handlers stay attached.
            Master.form.MDXControl.HMIControls.Remove(this.TMIBAddCtrl);
            this.TMIBAddCtrl.deInitDX3D(Master.form.MDXControl);
            Master.form.MDXControl.HMIControls.Remove(this.TMIBSelectCtrl);
            this.TMIBSelectCtrl.deInitDX3D(Master.form.MDXControl);
            Master.form.MDXControl.HMIControls.Remove(this.ConnectionCtrl);
            this.ConnectionCtrl.deInitDX3D(Master.form.MDXControl);
            Master.form.MDXControl.Invalidate();
        }

        public void TMIBAddCtrl_Execute(object sender, MouseEventArgs e)
        {
            // Only TMIBAddProxy.Data carries an action and a position; any other mouse arguments
            // are ignored.
            if (!(e is TMIBAddProxy.Data)) return;

            TMIBAddProxy.Data d = (TMIBAddProxy.Data)e;
            switch (d.Action)
            {
                case TMIBAddProxy.Action.DROP:
                case TMIBAddProxy.Action.DROP_MOXA:
                    {
                        // A drop at or above MaxTMIBNumber is ignored. A TMIB v3 drop also needs
                        // EnableUseTMIBv3, but a Moxa drop does not.
                        if (Master.settings.TISF.TMIBs.Count >= Master.settings.TISFConfiguration.MaxTMIBNumber) return;

                        var type = d.Action == TMIBAddProxy.Action.DROP_MOXA ? UnitType.Moxa : UnitType.TMIB_V3_ETHERNET;
						if (UnitType.TMIB_V3_ETHERNET == type && !Master.settings.EnableUseTMIBv3) return;

						var settings = CreateNewTMIB(d.At, type);
                        // Events fire in the order SelectionChanged, TopologyChanged, TMIBChanged.
                        // The first and last are skipped when Master could not create the unit.
                        if (null != SelectionChanged && null != settings) SelectionChanged(this, settings);
                        if (null != TopologyChanged) TopologyChanged(this, new EventArgs());
                        if (null != TMIBChanged && null != settings) TMIBChanged(this, new Tuple<int, bool>(settings.Key, true));
                        break;
                    }
                case TMIBAddProxy.Action.MOVE:
                    {
                        // MOVE and MOVE_MAP change no settings; they only pass the mouse position
                        // on to the control.
                        var pos = e.Location;
                        Master.form.MDXControl.SetLocationMouseDown(pos);
                        break;
                    }
                case TMIBAddProxy.Action.MOVE_MAP:
                    {
                        this.Master.form.MDXControl.MoveMap(e.Location, true);
                        break;
                    }
            }
        }

        
        void TMIBSelectCtrl_Execute(object sender, MouseEventArgs e)
        {
            if (!(e is TMIBSelectProxy.Data)) return;

            TMIBSelectProxy.Data d = (TMIBSelectProxy.Data)e;
            // A key missing from TISF.TMIBs cancels every action, including those such as DISPLACE
            // that do not use the settings.
            if (!Master.settings.TISF.TMIBs.ContainsKey(d.Key)) return;

            TMIBSettings settings = Master.settings.TISF.TMIBs[d.Key];

            switch (d.Action)
            {
                case TMIBSelectProxy.Action.DROP:
                    {
                        // A drop changes nothing here; positions are written by MOVE.
                        break;
                    }
                case TMIBSelectProxy.Action.FETCH:
                    {
                        if (null != TMIBAddCtrl) this.TMIBAddCtrl.Reset();
                        if (null != SelectionChanged) SelectionChanged(this, settings);
                        break;
                    }
                case TMIBSelectProxy.Action.MOVE:
                    {
                        settings.Position = d.At;
                        // The renderer's cached drawing for this unit is invalidated before the
                        // control redraws, so the unit is drawn at d.At.
                        Master.form.MDXControl.tmibRenderer.Invalidate(settings);
                        Master.form.MDXControl.Invalidate();
                        break;
                    }
                case TMIBSelectProxy.Action.REMOVE:
                    {
                        RemoveTMIB(d.Key);
                        break;
                    }
                case TMIBSelectProxy.Action.CONNECT:
                    {
                        Master.connectTMIBWithSensor(d.Key, d.SensorKey);
                        // The select proxy's DX3D resources are rebuilt after the connect;
                        // DISCONNECT skips this step.
                        this.TMIBSelectCtrl.initDX3D(this.Master.form.MDXControl);
                        if (null != this.TopologyChanged) this.TopologyChanged(this, new EventArgs());
                        if (null != this.ConnectionChanged) this.ConnectionChanged(this, new Tuple<int, int, bool>(d.Key, d.SensorKey, true));
                        break;
                    }
                case TMIBSelectProxy.Action.DISCONNECT:
                    {
                        Master.disconnectTMIBFromSensor(d.Key, d.SensorKey);
                        if (null != this.TopologyChanged) this.TopologyChanged(this, new EventArgs());
                        if (null != this.ConnectionChanged) this.ConnectionChanged(this, new Tuple<int, int, bool>(d.Key, d.SensorKey, false));
                        break;
                    }
                case TMIBSelectProxy.Action.TOGGLE_ACTIVE:
                    {
                        // An unknown sensor key cancels the toggle.
                        if (!Master.settings.TISF.Sensors.ContainsKey(d.SensorKey)) return;
                        if (null != this.IsActiveChanged) this.IsActiveChanged(this, d.SensorKey);
                        break;
                    }
                case TMIBSelectProxy.Action.DISPLACE:
                    {
                        this.ConnectionCtrl.updateSensorConnectionDrawablePosition(d.Key, d.At, d.Displacement);
                        break;
                    }
            }

        }

        public TMIBSettings CreateNewTMIB(Point position, UnitType type)
        {
            // When Master.addNewTMIB returns null, no position is set and the select proxy gets no
            // entry. The redraw, re-initialization and RefreshAddCtrl still run, and null is
            // returned, which TMIBAddCtrl_Execute checks for.
            TMIBSettings settings = this.Master.addNewTMIB(type);
            if (null != settings)
            {
                settings.Position = position;

                // update new TMIB in HW-selection window
                this.TMIBSelectCtrl.addTMIB(settings.Key, (int)settings.DeviceID, settings.Position, settings.UnitType);
            }

            this.Master.form.MDXControl.tmibRenderer.Invalidate(settings);
            this.Master.form.MDXControl.Invalidate();
            this.TMIBSelectCtrl.initDX3D(Master.form.MDXControl);
            // RefreshAddCtrl takes the add proxy off the control once this unit reaches
            // MaxTMIBNumber.
            RefreshAddCtrl();
            return settings;
        }

        public void RemoveTMIB(int tmibKey)
        {
            if (!Master.settings.TISF.TMIBs.ContainsKey(tmibKey)) return;
            // Removal is refused at or below MinTMIBNumber. For example, with a minimum of 1 and a
            // single unit, nothing happens and no events fire.
            if (Master.settings.TISF.TMIBs.Count <= Master.settings.MinTMIBNumber) return;

            // The settings are read before removal so that the renderer invalidation and
            // TMIBChanged below can still use the removed unit.
            TMIBSettings settings = Master.settings.TISF.TMIBs[tmibKey];
            this.Master.removeTMIB(tmibKey);

            // Selection moves to the first entry the dictionary enumerates, or to null when no
            // unit is left. SelectionChanged fires before the select proxy and renderer are
            // updated.
            TMIBSettings newSettings = Master.settings.TISF.TMIBs.Count>0 ? Master.settings.TISF.TMIBs.ElementAt(0).Value : null;
            if (null != SelectionChanged) SelectionChanged(this, newSettings);

            TMIBSelectCtrl.removeTMIB(tmibKey);

            this.Master.form.MDXControl.tmibRenderer.Invalidate(settings);
            this.Master.form.MDXControl.Invalidate();

            // Removing may bring the count below MaxTMIBNumber, so the add proxy can come back.
            RefreshAddCtrl();
            if (null != TopologyChanged) TopologyChanged(this, new EventArgs());
            if (null != TMIBChanged) TMIBChanged(this, new Tuple<int, bool>(settings.Key, false));
        }

        public void Dispose()
        {
            // Each proxy is disposed and then its Execute handler is detached; the properties and
            // Master are cleared afterwards.
            if (null != TMIBAddCtrl)
            {
                this.TMIBAddCtrl.Dispose();
                this.TMIBAddCtrl.Execute -= TMIBAddCtrl_Execute;
            }
            TMIBAddCtrl = null;

            if (null != TMIBSelectCtrl)
            {
                this.TMIBSelectCtrl.Dispose();
                this.TMIBSelectCtrl.Execute -= TMIBSelectCtrl_Execute;
            }
            TMIBSelectCtrl = null;
            Master = null;
        }
    }

   
}
