/*
 * Identifies built-in reports, numbered 1 to 10 in declaration order, with one report set apart at
 * 9999.
 */
namespace ServerMonitoring.Common.Models
{
    public enum StandardReportEnum
    {
        ConcurrentSessionsHourlyReport = 1,
        AvgCpuMemoryDiskReport,
        NetworkUsageReport,
        ApplicationUsagePerUserAndServerReport,
        ApplicationUsagePerServerReport,
        WebsiteAvailabilityReport,
        WebsiteResponseCodes,
        WebsitePerformanceReport,
        UserPresenceReport,
        UserAttendance,
        /// <summary>
        /// Members inserted above this one keep counting from 11, so this value does not change
        /// when the list grows.
        /// </summary>
        DetailedRamCpuUsageReport = 9999//Intentionnaly high to avoid id conflict
    }
}
