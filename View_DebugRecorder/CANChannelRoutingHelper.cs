namespace SmartFrame.Modules.View.DebugRecorder
{
    using System.Collections.Generic;

    /// <summary>Helps to analyse the channel routings.</summary>
    public static class CANChannelRoutingHelper
    {
        /// <summary>Check if there is NO routing.</summary>
        public static bool NoRouting(IList<System.Tuple<int, int>> rt)
        {
            // no routing at all
            if (rt.Count == 0)
            {
                // so no routing is defined
                return true;
            }

            // if routings is defined ...
            foreach (var route in rt)
            {
                // ... look if any is defined
                if (0 <= route.Item1)
                {
                    // yes, at least one routing is found.
                    return false;
                }
            }

            // no routing is defined.
            return true;
        }

        /// <summary>Check if only the same channels are mapped.


        /// i. e. source channel 0 to destination channel 0 etc.


        /// </summary>
        public static bool Is1By1Routing(IList<System.Tuple<int, int>> rt)
        {
            // look each mapping.
            foreach (var route in rt)
            {
                // if the source (Item1) and destination (item2) are different 
                // then it is no 1:1 routing
                if (route.Item1 != route.Item2)
                {
                    // Any single pair whose source and destination differ is enough; an empty list
                    // counts as 1:1 because the loop never runs.
                    return false;
                }
            }

            // is 1:1 routing.
            return true;
        }

        /// <summary>Check if only one channel is defined and if it is mapped from same channel to same channel.


        /// i. e. source channel 0 to destination channel 0 etc.


        /// </summary>
        public static bool IsExactMapping(IList<System.Tuple<int, int>> rt)
        {
            // look for single entry.
            if (1 != rt.Count)
            {
                // no
                return false;
            }

            // look if mapping the same channel.
            var route = rt[0];

            // not the same channel
            if ((0 > route.Item1) || (0 > route.Item2) || (route.Item1 != route.Item2))
            {
                // Negative channel numbers are rejected on either side, so a single (-1,-1) pair
                // is not an exact mapping even though both sides are equal.
                return false;
            }

            // Exactly one pair with equal, non-negative channels, e.g. (2,2); (0,0),(1,1) fails on
            // the count check.
            return true;
        }
    }
}
