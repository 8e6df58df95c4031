/*
 * Base class for views fed with decoded CAN data. When data arrives, dataInterface_GotNewDataEvent
 * stores the single value helper and keeps a cloned copy of the first or newly loaded
 * specification data as the layout basis, marking the view for reinit. It also stores complete
 * sensor lists and requests UI updates. UpdateUI then either rebuilds the layout from the stored
 * copy or redraws, holding viewDataLock around the subclass drawing calls. Subclasses supply
 * InitView, UpdateDataCustom and RedrawCustom.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.View;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using System;
using System.Windows.Forms;


namespace SmartFrame.Modules.DataPro.Interpretation
{
    public abstract class InterpretedCANDataViewModule : ViewModule
    {
        /// <summary>
        /// Cloned so that later changes to the sender's object do not alter the layout basis.
        /// </summary>
        protected InterpretedCANData interpretedCANDataForInit;
        protected SingleValueHelper singleValueHelper;
        

        protected InterpretedCANData interpretedCANData = new InterpretedCANData();
        protected object viewDataLock = new object();
        protected bool doViewReinit;
        protected bool doRedraw;

        protected abstract void RedrawCustom();
        protected abstract void UpdateDataCustom(InterpretedCANData completeSensorList, bool checkSensorNumber);
        protected abstract void InitView(InterpretedCANData newInterpretedCANData);

        public InterpretedCANDataViewModule(SmartFrameForm form)
            : base(form)
        {
        }

        /// <summary>
        /// Only drops the references to the decoded data and the helper; nothing is disposed here.
        /// </summary>
        public override void Dispose()
        {
            if (interpretedCANData != null)
            {
                interpretedCANData = null;
            }

            if (interpretedCANDataForInit != null)
            {
                interpretedCANDataForInit = null;
            }

            if (singleValueHelper != null)
            {
                singleValueHelper = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// A pending reinit is pushed through base.UpdateView with ForceDoUpdate set to true for
        /// that one call, and the previous value is restored afterwards.
        /// </summary>
        protected virtual void dataInterface_GotNewDataEvent(object sender, DataEventArgs e)
        {
            if (SyncType.SetSingleValueHelper == e.SyncType)
            {
                singleValueHelper = e.NewData as SingleValueHelper;
            }

            if (e.NewData is InterpretedCANData)
            {
                if ((null == this.interpretedCANDataForInit) ||
                    (e.SyncType == SyncType.NewCANSpecLoaded) ||
                    (e.NewData as InterpretedCANData).NewCANSpecLoaded)
                {
                    this.interpretedCANDataForInit = (e.NewData as InterpretedCANData).Clone() as InterpretedCANData;

                    this.doViewReinit = true;
                }

                if ((e.SyncType == SyncType.NewCANSpecLoaded) ||
                    (e.NewData as InterpretedCANData).IsCompletedSensorList ||
                    (e.NewData as InterpretedCANData).NewCANSpecLoaded)
                {
                    interpretedCANData = e.NewData as InterpretedCANData;
                }
            }

            if (this.doViewReinit)
            {
                bool oldForceDoUpdate = this.ForceDoUpdate;
                this.ForceDoUpdate = true;
                base.UpdateView(this, e); // force redraw once!
                this.ForceDoUpdate = oldForceDoUpdate;
            }

            if (e.SyncType == SyncType.NewData)
            {
                this.UpdateData(e.NewData);
            }
            // The data is still stored above; only the final view update is left out in this mode.
            if (((IOModuleSettings)this.Settings).DataProcessingTrigger == UpdateViewBy.UpdateTimer)
            {
                // NOT updating the View, when Data is processed instantly -> otherwise the CPU will be busy with drawing
                return;
            }
            base.UpdateView(this, e);
        }

        /// <summary>
        /// Only complete sensor lists reach UpdateDataCustom, with the sensor number check on; any
        /// other data only marks a redraw.
        /// </summary>
        protected virtual void UpdateData(object newData)
        {
            var newSensorList = newData as InterpretedCANData;
            if (newSensorList != null && newSensorList.IsCompletedSensorList)
            {
                this.UpdateData(newSensorList, true);
            }
            this.doRedraw = true;
        }

        protected void Redraw()
        {
            this.RedrawCustom();
            this.doRedraw = false;
        }

        protected void UpdateData(InterpretedCANData completeSensorList, bool checkSensorNumber)
        {
            this.UpdateDataCustom(completeSensorList, checkSensorNumber);
            this.doRedraw = true;
        }

        /// <summary>
        /// Null event data means a plain redraw. Decoded data with a reinit pending rebuilds the
        /// layout from the stored copy and then fills it from that copy without the sensor number
        /// check. Exceptions are reported instead of thrown.
        /// </summary>
        protected override void UpdateUI(object sender, DataEventArgs e)
        {
            if (!this.showAllowed)
            {
                return;
            }

            try
            {
                if (e.NewData == null)
                {
                    lock (viewDataLock)
                    {
                        Redraw();
                    }
                }
                else if ((e.NewData is InterpretedCANData) && this.doViewReinit)
                {
                    lock (viewDataLock)
                    {
                        this.InitView(this.interpretedCANDataForInit);
                    }
                    this.UpdateData(this.interpretedCANDataForInit, false);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.Exception(ex);
            }
        }
    }
}
