/*
 * Holds a header main and sub number with a per-part map of compare results; Reset sets both
 * numbers back to -1 and empties the map.
 */
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class PMOCompareResClass
    {
        public void Reset()
        {
            HeaderMainNumber = -1;
            HeaderSubNumber = -1;
            compareResults.Clear();
        }

        public int HeaderMainNumber = -1;
        public int HeaderSubNumber = -1;

        public Dictionary<PMOParts, PMOPartCompareResults> compareResults = new Dictionary<PMOParts, PMOPartCompareResults>();
    }
}
