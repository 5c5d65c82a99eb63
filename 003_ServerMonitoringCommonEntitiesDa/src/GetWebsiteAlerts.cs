namespace ServerMonitoring.Common.Entities.DataModels
{
    /// <summary>
    /// Website counterpart of GetAlerts: the same threshold, delay, unit and channel switches, with
    /// the text field Website_Names in place of server names. AlertTypeId is non-nullable here too,
    /// so a null source column fails to materialize.
    /// </summary>
    public class GetWebsiteAlerts
    {
        public int Id { get; set; }
        public int AlertTypeId { get; set; }
        public bool ThresholdOrder { get; set; }
        public double Threshold { get; set; }
        public string Unit { get; set; }
        public int? MinutesBeforeFiring { get; set; }
        public string Alert { get; set; }
        public string Email { get; set; }
        public string Website_Names { get; set; }
        public bool IsEmailEnabled { get; set; }
        public bool IsTeamsEnabled { get; set; }
        public bool IsWindowsAlertEnabled { get; set; }
        public bool IsSmsEnabled { get; set; }
    }
}
