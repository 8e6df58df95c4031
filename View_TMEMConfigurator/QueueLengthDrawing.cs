using System;
using System.Collections.Generic;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Generic;
using System.Windows;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Draws a bar from the start of a queue-length control zone whose length follows the measured
    /// queue, coloured by whether the minimum length is reached.
    /// </summary>
    class QueueLengthDrawing : IDisposable
    {
        /// <summary>
        /// current TMEMControl
        /// </summary>
        private MDXTMEMControl TMEMControl;

        private bool disposedValue;

        /// <summary>
        /// settings for module
        /// get them from TMEMControl
        /// </summary>
        TMEMConfiguratorSettings settings
        {
            get
            {
                return TMEMControl?.Settings;
            }
        }

        /// <summary>
        /// return TISF settings
        /// </summary>
        private TISFSettings tisf
        {
            get
            {
                return settings?.TISF;
            }
        }

        /// <summary>
        /// helper to ensure the TriggerSetting may be drawn with correct TriggerPointSetting
        /// </summary>
        TriggerSettings owner;

        /// <summary>
        /// real queue length date 
        /// </summary>
        private double currentQueueLength = Int32.MinValue;

        /// <summary>
        /// set the current queue length
        /// invalidate rendering process if length is changed with more than 20 centimeter
        /// </summary>
        public double QueueLength
        {
            get
            {
                return this.currentQueueLength;
            }
            set
            {
                // Changes of 0.2 or less are stored but do not invalidate, so small jitter in the
                // measured length does not cause a redraw.
                if(Math.Abs(value - this.currentQueueLength) > 0.2)
                {
                    // Needs TMEMControl to be set; assigning after Dispose throws a
                    // NullReferenceException.
                    this.TMEMControl.triggerRenderer.Invalidate(this);
                }

                this.currentQueueLength = value;
            }
        }

        /// <summary>
        /// factory method
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="master"></param>
        /// <returns></returns>
        public static QueueLengthDrawing Create(TriggerSettings ts, MDXTMEMControl master)
        {
            // Only triggers set up for single queue-length control get a drawing; all other cases
            // return null, so callers must check for null.
            if (master == null || ts?.TriggerPointSettings == null || ts.TriggerPointSettings.PredefinedTriggerApp != PredefinedTriggerApps.SingleQueueLengthControl)
            {
                return null;
            }
            else
            {
                return new QueueLengthDrawing(ts, master);
            }
        }

        /// <summary>
        /// create a new instance of QueueLengthDrawing
        /// it indicates the begin of a zone and the color depends to the queue length.
        /// length may be changed from outside with setter (Setting Trigger App in TriggerPointSettings)
        /// triggers a RenderingProcess if length is changed merely.
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="master"></param>
        private QueueLengthDrawing(TriggerSettings ts, MDXTMEMControl master)
        {
            this.TMEMControl = master;
            this.owner = ts;
            // Runs through the setter, so a new instance invalidates its own rendering once.
            this.QueueLength = 0.0;
        }

        /// <summary>
        /// create an empty list if not enough confioguration is available
        /// create start/end of zone and color is depending to the queue length
        /// </summary>
        /// <returns></returns>
        public List<Line2D> CreateLines()
        {
            List<Line2D> list = new List<Line2D>();
            // tisf is dereferenced before settings is null-checked, so this check relies on the
            // control still holding its settings.
            if (!tisf.validSettings(this.owner) || settings == null || this.owner.TriggerPointSettings.PredefinedTriggerApp != PredefinedTriggerApps.SingleQueueLengthControl)
                return list;

            // At or above QueueMinLength the excess colour is used, below it the OK colour.
            var color = (this.QueueLength >= this.owner.TriggerPointSettings.QueueMinLength ? settings.QueueLengthExcessColor : settings.QueueLengthOKColor);
            // A nearly transparent colour (alpha below 10) draws nothing at all.
            if (color.A < 10)
                return list;

            var ts = tisf.Zones[owner.MeasLine];
            // Half of the zone width less 0.6, held between 0.1 and 0.5; a 2.0 wide zone gives
            // (2.0-0.6)/2 = 0.7, clamped to 0.5.
            double width = Math.Min(0.5, Math.Max(0.1, (ts.getWidth(tisf) - 0.6) / 2.0));

            var P = ts.getNodes(tisf, settings.TISFConfiguration);
            // The bar is cut to the queue length but at least 0.2 long and at most the zone
            // length, so an empty queue still shows a short stub.
            P = VectorCalc.getSubsegment(P, 0, Math.Max(0.2, Math.Min(QueueLength, VectorCalc.getLength(P))));
            var LP = VectorCalc.getParallel(P, width);
            var RP = VectorCalc.getParallel(P, -width);

            Line2D.AddLine2D(LP, LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, color, 8, list);
            Line2D.AddLine2D(RP, LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, color, 8, list);

            int idx = P.Length - 1;
            // Closes the far end of the bar between the two side lines.
            list.Add(new Line2D(LineTypes.TriggerPoint, RP[idx].getPointF(), LP[idx].getPointF(), color) { Width = 8 });

            return list;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.owner = null;
                    this.TMEMControl = null;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
