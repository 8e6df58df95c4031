/*
 * Plain data holder for one detected object of a sensor: its number, class, speeds, size and a
 * list of positions. Positions is null until assigned.
 */
using System.Collections.Generic;
using SmartFrame.App.Settings.Module;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class Target
    {
        #region Variables

        public uint SensorNr;
        public uint ObjectNumber;
        public uint ObjectClass;
        public uint SpeedX;
        public uint SpeedY;
        public uint Size;
        public uint Length;
        public uint Width;
        public List<TargetPosition> Positions;

        #endregion
    }
}
