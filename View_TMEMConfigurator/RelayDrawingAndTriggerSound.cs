/*
 * Builds the line geometry that shows one trigger as a relay frame inside its zone, and drives the
 * tones for active relays. RelayDrawing.CreateLines draws, along the zone's node path, the frame
 * outline, the crossing lines and the end caps, plus a queue limit marker for queue length
 * triggers, and a text label rendered through a font-to-lines converter that all instances share.
 * The color comes from State, which the State setter maps to one of the module's relay colors. On
 * every draw, TriggerSoundProxy gets each trigger's RelayDrawing from the trigger renderer and
 * uses that object's State to play or stop its tone.
 */
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.Drawing;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class RelayDrawing : IDisposable
    {
        /// <summary>
        /// Shared by all instances: the first constructor call creates it with line width 1.8, and
        /// later instances reuse it.
        /// </summary>
        public static FontByLines FontToLines;
        ColorWrapper color = new ColorWrapper(System.Drawing.Color.Gray);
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
        /// helper for implement a play sound file if it gets signal
        /// </summary>
        public DXPlayTone PlayToneHelper { get; private set; }

        /// <summary>
        /// establish an RelayDrawing
        /// </summary>
        public RelayDrawing(TriggerSettings ts, MDXTMEMControl master)
        {
            this.TMEMControl = master;
            this.owner = ts;

            if (FontToLines == null)
            {
                FontToLines = new FontByLines(LineTypes.TriggerPoint);
                FontToLines.LineWidth = 1.8f;
            }

            // Each instance owns its tone player; TriggerSoundProxy uses it and Dispose releases
            // it.
            this.PlayToneHelper = new DXPlayTone();
            // The State setter reads settings, so master must already be set and have Settings;
            // this call also replaces the initial gray with RelayColorUnknown.
            this.State = TriggerRenderer.RelayStates.Unknown;
        }

        private TriggerRenderer.RelayStates _state;

        /// <summary>
        /// set/get internal state of relay with translation in interal color
        /// </summary>
        public TriggerRenderer.RelayStates State
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
                // Any state other than UnAssigned, Active or NotActive, Unknown included, falls to
                // RelayColorUnknown.
                switch (value)
                {
                    case TriggerRenderer.RelayStates.UnAssigned:
                        this.color.Color = settings.RelayColorNotAssigned;
                        break;
                    case TriggerRenderer.RelayStates.Active:
                        this.color.Color = settings.RelayColorActive;
                        break;
                    case TriggerRenderer.RelayStates.NotActive:
                        this.color.Color = settings.RelayColorNotActive;
                        break;
                    default:
                        this.color.Color = settings.RelayColorUnknown;
                        break;
                }
            }
        }

        public List<Line2D> CreateLines()
        {
            List<Line2D> list = new List<Line2D>();
            if (!tisf.validSettings(this.owner))
                return list;

            var ts = tisf.Zones[owner.MeasLine];
            
            // The frame is 0.6 narrower than the zone, and cWidth is half of that, so LP and RP
            // sit symmetrically on each side of the node path.
            double width = ts.getWidth(tisf) - 0.6f;
            // Length along the zone that each trigger's frame takes; labels of several triggers in
            // one zone are stacked at this spacing via offsetOfTriggerFrame.
            double triggerRatio = 2.5;
            double cWidth = width / 2.0;

            // The relay index is shown 1-based and -1 means no relay: sensor 3 with
            // AssignedToRelay 0 gives "S3O1", and with -1 gives "S3noO"; a nonzero ToneFrequency
            // adds "@".
            string s = "S" + this.owner.Sensor + (this.owner.TriggerPointSettings.AssignedToRelay == -1 ? "noO" : ("O" + (this.owner.TriggerPointSettings.AssignedToRelay + 1)));
            if (this.owner.TriggerPointSettings.ToneFrequency != 0)
                s += "@";
            double offset = offsetOfTriggerFrame(ts, this.owner, triggerRatio);

            var P = ts.getNodes(tisf, settings.TISFConfiguration);
            var LP = VectorCalc.getParallel(P, cWidth);
            var RP = VectorCalc.getParallel(P, -cWidth);

            Line2D.AddLine2D(LP, LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, this.color, 2, list);
            Line2D.AddLine2D(RP, LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, this.color, 2, list);
            // Both argument orders of getCrossing are drawn, at width 1, inside the width-2
            // outline.
            Line2D.AddLine2D(VectorCalc.getCrossing(RP, LP), LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, this.color, 1, list);
            Line2D.AddLine2D(VectorCalc.getCrossing(LP, RP), LineTypes.TriggerPoint, ArrowLineTypes.NoArrows, this.color, 1, list);
            // These caps join RP to LP at the first node and at the last node to close the frame.
            list.Add(new Line2D(LineTypes.TriggerPoint, RP[0].getPointF(), LP[0].getPointF(), this.color) { Width = 2 }); 
            int idx = P.Length - 1;
            list.Add(new Line2D(LineTypes.TriggerPoint, RP[idx].getPointF(), LP[idx].getPointF(), this.color) { Width = 2 }); 

            if(owner.TriggerPointSettings.PredefinedTriggerApp == PredefinedTriggerApps.SingleQueueLengthControl)
            {
                if(settings.QueueLengthLimitColor.A > 10)
                {
                    // The limit is clamped to the path length: with QueueMinLength 10 on a 25 long
                    // path, mPoint lies at 9.5 and mPoint2 at 10; with QueueMinLength 0, they lie
                    // at 0 and 0.5.
                    var limitpoint = Math.Max(0, Math.Min(VectorCalc.getLength(P), (double) owner.TriggerPointSettings.QueueMinLength)); 
                    Vector mLine = new Vector();
                    var mPoint = VectorCalc.getPointAt(Math.Max(0, limitpoint - 0.5), P, out mLine);
                    Vector mLine2 = new Vector();
                    var mPoint2 = VectorCalc.getPointAt(Math.Max(0.5, limitpoint), P, out mLine2);
                    // The vector is scaled by the full frame width, not cWidth, so the bar at
                    // mPoint2 and the two lines from mPoint to its ends make a wedge pointing back
                    // toward the path start.
                    mLine2 *= width;
                    list.Add(new Line2D(LineTypes.TriggerPoint, (mPoint2 + mLine2).getPointF(), (mPoint2 - mLine2).getPointF(), settings.QueueLengthLimitColor) { Width = 2.5f });
                    list.Add(new Line2D(LineTypes.TriggerPoint, mPoint.getPointF(), (mPoint2 - mLine2).getPointF(), settings.QueueLengthLimitColor) { Width = 2.5f });
                    list.Add(new Line2D(LineTypes.TriggerPoint, mPoint.getPointF(), (mPoint2 + mLine2).getPointF(), settings.QueueLengthLimitColor) { Width = 2.5f });
                }
            }


            // P needs at least two nodes here; normal is the direction of the first segment and
            // parallel points from the right side to the left side.
            Vector normal = P[1] - P[0];
            normal.Normalize();
            Vector parallel = LP[0] - RP[0];
            parallel.Normalize();
            // The label box starts 0.5 plus the stacking offset along the zone, runs 1.7
            // (triggerRatio - 0.8) along it and width - 0.7 across it, with character size (width
            // - 0.7) / 11.
            list.AddRange(RelayDrawing.FontToLines.GetLines(s, P[0] + normal * (0.5 + offset), normal * (triggerRatio - 0.8), -parallel * (width - 0.7), (width - 0.7) / 11.0, this.color));
            return list;
        }

        /// <summary>
        /// offset of the trigger frame within its zone
        /// </summary>
        /// <param name="zs"></param>
        /// <param name="ts"></param>
        /// <param name="frameSize"></param>
        /// <returns></returns>
        private static double offsetOfTriggerFrame(ZoneSettings zs, TriggerSettings ts, double frameSize)
        {
            double offset = 0;
            if (zs.Trigger.Count != 0)
            {
                // Adds one frame size for each trigger listed before this one: as the third
                // trigger it gets 5.0, and a key that is not in the list gets Count times
                // frameSize.
                foreach (int key in zs.Trigger)
                {
                    if (key == ts.Key)
                        break;
                    offset += frameSize;
                }
            }
            return offset;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The tone player is disposed before the references are cleared.
                    PlayToneHelper?.Dispose();
                    PlayToneHelper = null;

                    color = null;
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

    /// <summary>
    /// A proxy that draws nothing; the render loop calls its draw methods and it uses each call to
    /// update the trigger tones.
    /// </summary>
    class TriggerSoundProxy : ControlProxy, IDisposable
    {
        /// <summary>
        /// current TMEMControl
        /// </summary>
        private MDXTMEMControl TMEMControl;
        public TriggerSoundProxy(MDXTMEMControl master) : base(master)
        {
            this.Visible = true;
            this.TMEMControl = master;
        }

        public void Dispose()
        {
            this.TMEMControl = null;
        }

        /// <summary>
        /// Both draw overloads only run the sound pass, whatever the drawing backend.
        /// </summary>
        public override void draw(DrawingContext dc)
        {
            PlayTriggerSound();
        }

        public override void draw(Graphics graphics)
        {
            PlayTriggerSound();
        }

        private void PlayTriggerSound()
        {
            // Holds the frequencies already started in this pass, so each frequency plays once
            // even when several active triggers share it.
            var set =new HashSet<int>(); 
            foreach (var ts in this.TMEMControl.Settings.TISF.Trigger.Values)
            {
                int freq = ts.TriggerPointSettings.ToneFrequency;
                // A trigger whose frequency has already played in this pass is skipped: it is
                // neither played nor stopped.
                if(ts.TriggerPointSettings.EnableTone && freq !=0 && set.Contains(freq) == false)
                {
                    // Gets the same RelayDrawing instance the trigger renderer draws, so the relay
                    // state shown and the tone agree.
                    var rd = this.TMEMControl.triggerRenderer.getRelayDrawingObject(ts);
                    if (rd.State == TriggerRenderer.RelayStates.Active)
                    {
                        // 200 is passed as the third PlaySound argument, and the frequency is
                        // recorded only when playback was requested.
                        rd.PlayToneHelper.PlaySound(this.TMEMControl, freq, 200);
                        set.Add(freq);
                    }
                    else
                    {
                        // Inactive relays stop their tone, which ends any sound started in an
                        // earlier pass.
                        rd.PlayToneHelper.StopSound();
                    }
                }
            }
        }
    }
}
