/*
 * Names the metrics and availability checks that can raise alerts, numbered from 1 so that 0
 * matches no kind.
 */
using System;

namespace ServerMonitoring.Common.Models
{
    public enum AlertTypeEnum
    {
        Cpu = 1,
        Memory,
        DiskReadUsage,
        DiskWriteUsage,
        NetWorkUsageOut,
        NetWorkUsageIn,
        DiskUsedSpace,
        ActiveUsers,
        ServerDownTime,
        WebsiteResponseTime,
        WebsiteDownTime
    }
}
