/*
 * Schedule intervals numbered from 1; Every15Minutes is last, so values are not in interval order.
 */
namespace ServerMonitoring.Common.Models
{
    public enum PeriodicityEnum
    {
        EveryHour = 1,
        Every4Hours,
        Every8Hours,
        Every12Hours,
        EveryDay,
        EveryWeek,
        EveryMonth,
        Every15Minutes
    }
}
