/*
 * Preset date ranges numbered from 1 plus Custom; IUtils.GetPeriod turns one into start and end.
 */
namespace ServerMonitoring.Common.Models
{
    public enum DateModeEnum
    {
        LastHour = 1,
        Last4Hours,
        Last8Hours,
        Today,
        Yesterday,
        Last7Days,
        Last30Days,
        Last90Days,
        Last180Days,
        Custom
    }
}
