/*
 * Read-only beam drawing parameters: alpha, colour, position, clipping, the draw and range modes
 * from BeamDrawingSettings, and a list of threshold drawing settings.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SmartFrame.App.Settings.Module.View
{
    public interface BeamDrawingParamsIfc
    {
        /// <summary>
        /// Being a byte, the alpha value is limited to 0 through 255.
        /// </summary>
        byte   AlphaValue      { get; }
        Color  PlainColor      { get; }
        float  ZPos            { get; }
        float  SNRClipping     { get; }

        BeamDrawingSettings.DrawModes  DrawMode   { get; }
        BeamDrawingSettings.RangeModes RangeMode  { get; }

        IList<ThresholdDrawingSettings> ThresholdSettings { get; }
    }
}
