using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// Samples collected during a batch (send times, send attempts).
    /// </summary>
    public class StatisticsCollection<T> : List<T>
    {
    }
}
