/*
 * Decodes raw antenna pattern data into float arrays of azimuth and elevation angles and levels,
 * keyed by beam type and cached in DataPool. The constructor calls CreateRawData, and
 * GetAntennaData then converts one beam type on first request.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.View.TargetDraw.ISOSNR
{
    public partial class AntennaDataPool
    {
        public Dictionary<SensorBeamTypes, AntennaData> DataPool { get { return dataPool; } }
        private Dictionary<SensorBeamTypes, AntennaData> dataPool = new Dictionary<SensorBeamTypes, AntennaData>();
        private Dictionary<SensorBeamTypes, AntennaDataRaw> dataPoolRaw = new Dictionary<SensorBeamTypes, AntennaDataRaw>();

        public AntennaDataPool()
        {
            CreateRawData();
        }

        /// <summary>
        /// Returns false only when no raw data exists for the type. Otherwise it converts once and
        /// caches the result, so repeat calls return true without converting again.
        /// </summary>
        public bool GetAntennaData(SensorBeamTypes antType)
        {
            if (dataPoolRaw == null || !dataPoolRaw.ContainsKey(antType))
            {
                return false;
            }

            if (!dataPool.ContainsKey(antType))
            {
                // The entry must exist before conversion, since GetDataFromRawData indexes
                // dataPool[antType] directly.
                dataPool.Add(antType, new AntennaData());
                GetDataFromRawData(antType);
            }

            return true;
        }

        private void GetDataFromRawData(SensorBeamTypes antType)
        {
            // BlockCopy below counts the raw length in bytes, so each float takes four raw bytes;
            // for example, a raw array of length 400 yields 100 floats.
            dataPool[antType].AnglesAzimuth = new float[dataPoolRaw[antType].AnglesAzimuth.Length / 4];
            dataPool[antType].LevelsAzimuth = new float[dataPoolRaw[antType].LevelsAzimuth.Length / 4];
            dataPool[antType].AnglesElevation = new float[dataPoolRaw[antType].AnglesElevation.Length / 4];
            dataPool[antType].LevelsElevation = new float[dataPoolRaw[antType].LevelsElevation.Length / 4];

            Buffer.BlockCopy(dataPoolRaw[antType].AnglesAzimuth, 0, dataPool[antType].AnglesAzimuth, 0, dataPoolRaw[antType].AnglesAzimuth.Length);
            Buffer.BlockCopy(dataPoolRaw[antType].LevelsAzimuth, 0, dataPool[antType].LevelsAzimuth, 0, dataPoolRaw[antType].LevelsAzimuth.Length);
            Buffer.BlockCopy(dataPoolRaw[antType].AnglesElevation, 0, dataPool[antType].AnglesElevation, 0, dataPoolRaw[antType].AnglesElevation.Length);
            Buffer.BlockCopy(dataPoolRaw[antType].LevelsElevation, 0, dataPool[antType].LevelsElevation, 0, dataPoolRaw[antType].LevelsElevation.Length);

            SensorBeamTypes referenceBeamType = SensorBeamUtil.ReferenceBeamType(antType);
            int beamValue = (int)referenceBeamType;
            // For reference beam types with these enum values, only the azimuth angles are
            // negated, so 12.5 becomes -12.5.
            if (beamValue == 30
                || beamValue >= 42 && beamValue <= 43
                || beamValue >= 47 && beamValue <= 48
                || beamValue >= 96 && beamValue <= 101)
            {
                for (int i = 0; i < dataPool[antType].AnglesAzimuth.Length; i++)
                {
                    dataPool[antType].AnglesAzimuth[i] = -dataPool[antType].AnglesAzimuth[i];
                }
            }
        }
    }
}
