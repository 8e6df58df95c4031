/*
 * Base for the TMEM canvas renderers: it holds the render control, reads the settings through it,
 * and tracks in three sets which settings objects currently have lines, strings or auxiliary
 * content on the canvas. Subclasses draw in Update and add those objects to the sets. Invalidate
 * switches to the control's thread and removes one object, or with null all of them, from both the
 * canvas and the sets, so the next Update redraws it. RenderControlTMEM adds that invalidating one
 * object also refreshes the sensor renderer's context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class RenderControlTMEM : RenderControlBase
    {
        /// <summary>
        /// Null when the render control is not an MDXTMEMControl, or after Dispose has cleared it.
        /// </summary>
        protected MDXTMEMControl TMEMControl
        {
            get { return (RenderControl as MDXTMEMControl); }
        }

        public RenderControlTMEM(MDXTMEMControl master)
            : base(master)
        {
        }

        /// <summary>
        /// After the base cleanup, a specific invalidation by any renderer other than the sensor
        /// renderer also invalidates the sensor renderer's SensorContext, so that overlay is
        /// redrawn too. AuxObjects is null once disposed, which stops this step.
        /// </summary>
        protected override void InvalidateSafe(object o)
        {
            if (TMEMControl == null)
                return;
            base.InvalidateSafe(o);
            if ((o != null) && (AuxObjects != null) && (this != TMEMControl.sensorRenderer))
                TMEMControl.sensorRenderer.Invalidate(TMEMControl.sensorRenderer.SensorContext);
        }
    }

    /// <summary>
    /// Base class for the renderer classes in the TMEMConfigurator.
    /// Holds links to the Control that uses the Renderers and to the Settings object used by the Renderers.
    /// Implements mechanisms for setting up and changing and removing overlay items like lines and strings on the TMEM canvas
    /// </summary>
    public class RenderControlBase : SmartFrame.Modules.View.TMEMConfigurator.RenderControl, IDisposable
    {
        /// <summary>
        /// Supplies the settings and receives UpdateLines and UpdateStrings calls; it becomes null
        /// on Dispose, after which Settings and tisf return null.
        /// </summary>
        protected IMDXRenderer RenderControl;
        protected TMEMConfiguratorSettings Settings
        {
            get { return (RenderControl == null) ? null : RenderControl.Settings; }
        }
        protected TISF.TISFSettings tisf
        {
            get { return (Settings == null) ? null : Settings.TISF; }
        }
        /// <summary>
        /// Membership means the object's overlay is drawn and current. hasObject checks all three
        /// sets, and each set is locked while in use.
        /// </summary>
        protected HashSet<object> LineObjects = new HashSet<object>();
        protected HashSet<object> StringObjects = new HashSet<object>();
        protected HashSet<object> AuxObjects = new HashSet<object>();

        public RenderControlBase(IMDXRenderer master)
        {
            this.RenderControl = master;
            this.RenderControl.PropertyChanged += new PropertyChangedEventHandler(Settings_PropertyChanged);
        }

        public virtual void Update()
        {
        }

        /// <summary>
        /// The work is posted with BeginInvoke to the thread that owns the control, and the call
        /// returns at once. If the render control is not a WinForms Control, nothing happens.
        /// </summary>
        public void Invalidate(object o)
        {
            if (RenderControl is Control)
            {
                (RenderControl as Control).BeginInvoke(new Action(() => InvalidateSafe(o)));
            }
        }
        /// <summary>
        /// Passing null to UpdateLines or UpdateStrings removes that key's entries. With o null,
        /// every tracked object is removed and the sets are emptied; otherwise only o is removed,
        /// and only if it was tracked.
        /// </summary>
        protected virtual void InvalidateSafe(object o)
        {
            if (RenderControl == null)
                return;

            if (o == null)
            {
                if (LineObjects != null)
                    lock (LineObjects)
                    {
                        foreach (object no in LineObjects)
                            RenderControl.UpdateLines(no, null);
                        LineObjects.Clear();
                    }

                if (StringObjects != null)
                    lock (StringObjects)
                    {
                        foreach (object no in StringObjects)
                            RenderControl.UpdateStrings(no, null);
                        StringObjects.Clear();
                    }

                if (AuxObjects != null)
                    lock (AuxObjects)
                        AuxObjects.Clear();
            }
            else
            {
                if (LineObjects != null)
                    lock (LineObjects)
                        if (LineObjects.Remove(o))
                            RenderControl.UpdateLines(o, null);

                if (StringObjects != null)
                    lock (StringObjects)
                        if (StringObjects.Remove(o))
                            RenderControl.UpdateStrings(o, null);

                if (AuxObjects != null)
                    lock (AuxObjects)
                        AuxObjects.Remove(o);

            }
        }

        protected bool hasObject(object o)
        {
            if (LineObjects != null)
                lock (LineObjects)
                    if (LineObjects.Contains(o))
                        return true;

            if (StringObjects != null)
                lock (StringObjects)
                    if (StringObjects.Contains(o))
                        return true;

            if (AuxObjects != null)
                lock (AuxObjects)
                    if (AuxObjects.Contains(o))
                        return true;

            return false;
        }

        protected virtual void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        #region IDisposable Members
        protected bool disposedValue = false; 
        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal by target and
        /// method. The overlay is cleared while RenderControl is still set, before it and the sets
        /// are nulled. disposedValue is set even when called with disposing false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (RenderControl != null)
                        RenderControl.PropertyChanged -= new PropertyChangedEventHandler(Settings_PropertyChanged);
                    InvalidateSafe(null);
                    RenderControl = null;

                    if (LineObjects != null)
                    {
                        LineObjects.Clear();
                        LineObjects = null;
                    }
                    if (StringObjects != null)
                    {
                        StringObjects.Clear();
                        StringObjects = null;
                    }
                    if (AuxObjects != null)
                    {
                        AuxObjects.Clear();
                        AuxObjects = null;
                    }

                }
            }
            this.disposedValue = true;
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }
}
