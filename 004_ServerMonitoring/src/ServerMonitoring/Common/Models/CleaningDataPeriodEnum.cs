/*
 * Cleanup spans in time units, and thresholds as percent full or gigabytes.
 */
namespace ServerMonitoring.Common.Models
{
    public enum CleaningDataPeriodEnum
    {
        Days,
        Weeks,
        Months,
        Years
    }

    public enum CleaningDataThresholdTypeEnum
    {
        PerCentFull,
        SizeInGb
    }
}
