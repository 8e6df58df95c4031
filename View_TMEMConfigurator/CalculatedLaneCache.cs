/*
 * Caches one CalculatedLane per LaneSettings key, so a lane's segment offsets and bounds are
 * computed only on its first request. A static Instance shares a single cache through
 * ICalculatedLane. Every read and write of the dictionary happens inside a lock on it, and an
 * entry stays until ResetCalculatedLane drops it.
 */
using System.Collections.Generic;
using System.Windows;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public class CalculatedLaneCache : ICalculatedLane
    {
        #region ICalculatedLane Members

        public CalculatedLane getCalculatedLane(LaneSettings ls)
        {
            lock (calculatedLanes)
            {
                if (calculatedLanes.ContainsKey(ls))
                    return calculatedLanes[ls];
                // The lane is built while the lock is held, so callers asking for the same
                // settings wait and then get the one stored instance.
                CalculatedLane cl = new CalculatedLane(ls);
                calculatedLanes[ls] = cl;
                return cl;
            }
        }

        public void ResetCalculatedLane(LaneSettings ls)
        {
            lock (calculatedLanes)
            {
                // A null argument clears every cached lane; otherwise only that lane is dropped
                // and gets rebuilt on its next request.
                if (null != ls)
                    calculatedLanes.Remove(ls);
                else
                    calculatedLanes.Clear();
            }
        }

        #endregion
        Dictionary<LaneSettings, CalculatedLane> calculatedLanes = new Dictionary<LaneSettings, CalculatedLane>();

        /// <summary>
        /// Singleton instance of the Cache
        /// </summary>
        public static ICalculatedLane Instance = new CalculatedLaneCache();
    }
}
