using System;
using System.Collections.Generic;

namespace ServerMonitoring.Common
{
    /// <summary>
    /// Used percentage of each mount point, keyed by the mount point.
    /// </summary>
    public class DiskUsageMeasure
    {
        public Dictionary<string, short> Measures { get; set; }
        public DateTime Date { get; set; }
    }
}
