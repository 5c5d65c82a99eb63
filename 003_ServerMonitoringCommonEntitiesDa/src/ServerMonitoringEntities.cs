/*
 * Entity Framework context for the monitoring database. The DbSet properties expose mapped sets
 * for querying and saving, and the PS_ methods call database functions imported into the model,
 * returning typed rows or, for PS_GetUserActivity, an int. Every function wrapper follows one
 * pattern: each argument becomes an ObjectParameter that is typed but empty when the caller passes
 * null, and the call then goes through the ObjectContext underneath this DbContext. The model
 * comes from mapping metadata rather than from code, so construction must supply a connection
 * string that carries that metadata.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;

namespace ServerMonitoring.Common.Entities.DataModels
{
    public class ServerMonitoringEntities : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework look the connection up in application
        /// configuration under ServerMonitoringEntities and fail if no such entry exists, instead
        /// of treating the string as a database name.
        /// </summary>
        public ServerMonitoringEntities()
            : base("name=ServerMonitoringEntities")
        {
        }

        /// <summary>
        /// Accepts a full connection string or a configuration name. For this context the string
        /// must include the model metadata, or model building falls back to OnModelCreating below
        /// and throws.
        /// </summary>
        public ServerMonitoringEntities(string nameOrConnectionString)
            : base(nameOrConnectionString)
        {
        }

        /// <summary>
        /// Runs only when no mapping metadata was supplied. Throwing
        /// UnintentionalCodeFirstException stops Entity Framework from building a model by
        /// convention from these classes, so keep the metadata in the connection string rather than
        /// removing this throw.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        /// <summary>
        /// Each set is virtual so a derived context, such as a test double, can replace it. Queries
        /// on a set run only when enumerated, and changes made through it are persisted by
        /// SaveChanges.
        /// </summary>
        public virtual DbSet<Alert> Alert { get; set; }
        public virtual DbSet<AlertHistory> AlertHistory { get; set; }
        public virtual DbSet<AlertServerAssignment> AlertServerAssignment { get; set; }
        public virtual DbSet<AlertType> AlertType { get; set; }
        public virtual DbSet<AlertWarning> AlertWarning { get; set; }
        public virtual DbSet<AlertWebsiteAssignment> AlertWebsiteAssignment { get; set; }
        public virtual DbSet<DateMode> DateMode { get; set; }
        public virtual DbSet<DiskUsage> DiskUsage { get; set; }
        public virtual DbSet<Network> Network { get; set; }
        public virtual DbSet<NetWorkUsage> NetWorkUsage { get; set; }
        public virtual DbSet<Parameter> Parameter { get; set; }
        public virtual DbSet<Performance> Performance { get; set; }
        public virtual DbSet<Periodicity> Periodicity { get; set; }
        public virtual DbSet<Process> Process { get; set; }
        public virtual DbSet<Report> Report { get; set; }
        public virtual DbSet<ReportSchedule> ReportSchedule { get; set; }
        public virtual DbSet<Server> Server { get; set; }
        public virtual DbSet<SessionState> SessionState { get; set; }
        public virtual DbSet<SrvUser> SrvUser { get; set; }
        public virtual DbSet<UseOfProcess> UseOfProcess { get; set; }
        public virtual DbSet<WebResponse> WebResponse { get; set; }
        public virtual DbSet<Website> Website { get; set; }
        public virtual DbSet<WebsiteAlertHistory> WebsiteAlertHistory { get; set; }
        public virtual DbSet<WebsiteAlertWarning> WebsiteAlertWarning { get; set; }
        /// <summary>
        /// These four sets return rows whose property types must match the source columns: a null
        /// in a column mapped to a non-nullable property, such as GetAlerts.AlertTypeId, makes
        /// materialization throw.
        /// </summary>
        public virtual DbSet<GetAlerts> GetAlerts { get; set; }
        public virtual DbSet<GetReportSchedules> GetReportSchedules { get; set; }
        public virtual DbSet<GetWebsiteAlerts> GetWebsiteAlerts { get; set; }
        public virtual DbSet<GetConnectedUsers> GetConnectedUsers { get; set; }
        public virtual DbSet<HttpResponseCodes> HttpResponseCodes { get; set; }
        /// <summary>
        /// The element type is the OperatingSystem class of this namespace, not
        /// System.OperatingSystem, because the enclosing namespace's type takes precedence over the
        /// using System import.
        /// </summary>
        public virtual DbSet<OperatingSystem> OperatingSystem { get; set; }

        /// <summary>
        /// Calls the PS_GetConcurrentSessionsNumberDaily import with a date range and returns
        /// PS_GetConcurrentSessionsNumberDaily_Result rows. A null beginDate does not drop the
        /// argument: BeginDate is still sent, with no value.
        /// </summary>
        public virtual ObjectResult<PS_GetConcurrentSessionsNumberDaily_Result> PS_GetConcurrentSessionsNumberDaily(DateTime? beginDate, DateTime? endDate)
        {
            // The two-way choice exists because the value constructor takes the parameter type
            // from the value and cannot accept null, while the typed constructor gives a DateTime
            // parameter whose Value stays null. Trace: if beginDate has a value, the first branch
            // copies it; if beginDate is null, the second branch builds an empty DateTime
            // parameter.
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            // DbContext implements IObjectContextAdapter explicitly, so the cast is needed to
            // reach ObjectContext. The first argument must equal the function import name in the
            // model, and the parameter names must equal its parameter names. The returned
            // ObjectResult can be enumerated only once and must be read before the context is
            // disposed.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetConcurrentSessionsNumberDaily_Result>("PS_GetConcurrentSessionsNumberDaily", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Same date-range pattern as the daily variant, returning
        /// PS_GetConcurrentSessionsNumberHourly_Result rows; both dates travel as DateTime
        /// parameters that may be empty.
        /// </summary>
        public virtual ObjectResult<PS_GetConcurrentSessionsNumberHourly_Result> PS_GetConcurrentSessionsNumberHourly(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetConcurrentSessionsNumberHourly_Result>("PS_GetConcurrentSessionsNumberHourly", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Takes no arguments, so the import is called with only its name; the result must still be
        /// enumerated once, within the context's lifetime.
        /// </summary>
        public virtual ObjectResult<PS_GetConnectedUsers_Result> PS_GetConnectedUsers()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetConnectedUsers_Result>("PS_GetConnectedUsers");
        }

        public virtual ObjectResult<PS_GetPerformancesByServer_Result> PS_GetPerformancesByServer(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetPerformancesByServer_Result>("PS_GetPerformancesByServer", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Unlike the other wrappers, this one calls the non-generic ExecuteFunction, which
        /// materializes no rows and returns the affected-row count the provider reports, so any
        /// rows the import produces do not reach the caller.
        /// </summary>
        public virtual int PS_GetUserActivity(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("PS_GetUserActivity", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Adds a third argument, Frequency, typed int; a null frequency sends an empty int
        /// parameter, just as null dates send empty DateTime parameters.
        /// </summary>
        public virtual ObjectResult<PS_GetNetworkUsage_Result> PS_GetNetworkUsage(DateTime? beginDate, DateTime? endDate, int? frequency)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            var frequencyParameter = frequency.HasValue ?
                new ObjectParameter("Frequency", frequency) :
                new ObjectParameter("Frequency", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetNetworkUsage_Result>("PS_GetNetworkUsage", beginDateParameter, endDateParameter, frequencyParameter);
        }

        /// <summary>
        /// Website availability over a date range, using the same null-to-empty-parameter rule for
        /// both bounds.
        /// </summary>
        public virtual ObjectResult<PS_GetWebsitesAvailability_Result> PS_GetWebsitesAvailability(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetWebsitesAvailability_Result>("PS_GetWebsitesAvailability", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Hourly counterpart of PS_GetWebsitesAvailability with identical arguments; only the
        /// import name and the result type differ.
        /// </summary>
        public virtual ObjectResult<PS_GetWebsitesAvailabilityHourly_Result> PS_GetWebsitesAvailabilityHourly(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetWebsitesAvailabilityHourly_Result>("PS_GetWebsitesAvailabilityHourly", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Date-range call returning PS_GetWebsitesResponsecodes_Result rows; the import name
        /// string, spelled Responsecodes, must match the model exactly.
        /// </summary>
        public virtual ObjectResult<PS_GetWebsitesResponsecodes_Result> PS_GetWebsitesResponsecodes(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetWebsitesResponsecodes_Result>("PS_GetWebsitesResponsecodes", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Takes four arguments in the order BeginDate, DateMode, EndDate, WebsiteName and passes
        /// them to ExecuteFunction in that same order; DateMode is sent as an int.
        /// </summary>
        public virtual ObjectResult<PS_GetWebsiteStatistics_Result> PS_GetWebsiteStatistics(DateTime? beginDate, int? dateMode, DateTime? endDate, string websiteName)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var dateModeParameter = dateMode.HasValue ?
                new ObjectParameter("DateMode", dateMode) :
                new ObjectParameter("DateMode", typeof(int));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            // websiteName is a reference type, so null is tested with != null rather than
            // HasValue. An empty string is not null and is sent as a real value, while null sends
            // an empty string-typed parameter.
            var websiteNameParameter = websiteName != null ?
                new ObjectParameter("WebsiteName", websiteName) :
                new ObjectParameter("WebsiteName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetWebsiteStatistics_Result>("PS_GetWebsiteStatistics", beginDateParameter, dateModeParameter, endDateParameter, websiteNameParameter);
        }

        /// <summary>
        /// Takes no arguments; runs the heatmap import and returns its typed rows.
        /// </summary>
        public virtual ObjectResult<PS_WebsitesAvailabilityHeatmap_Result> PS_WebsitesAvailabilityHeatmap()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_WebsitesAvailabilityHeatmap_Result>("PS_WebsitesAvailabilityHeatmap");
        }

        /// <summary>
        /// Same as PS_GetWebsiteStatistics without the website name: a begin date, DateMode as an
        /// int and an end date, each sent empty when null.
        /// </summary>
        public virtual ObjectResult<PS_GetWebsitePerformances_Result> PS_GetWebsitePerformances(DateTime? beginDate, int? dateMode, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var dateModeParameter = dateMode.HasValue ?
                new ObjectParameter("DateMode", dateMode) :
                new ObjectParameter("DateMode", typeof(int));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetWebsitePerformances_Result>("PS_GetWebsitePerformances", beginDateParameter, dateModeParameter, endDateParameter);
        }

        /// <summary>
        /// The single ServerId parameter is typed short, matching the short server ids used by the
        /// entities above; a null serverId sends an empty short parameter.
        /// </summary>
        public virtual ObjectResult<PS_GetProcessUsageRealTime_Result> PS_GetProcessUsageRealTime(short? serverId)
        {
            var serverIdParameter = serverId.HasValue ?
                new ObjectParameter("ServerId", serverId) :
                new ObjectParameter("ServerId", typeof(short));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetProcessUsageRealTime_Result>("PS_GetProcessUsageRealTime", serverIdParameter);
        }

        /// <summary>
        /// Date-range call returning PS_GetUserPresence_Result rows, with each null bound sent as
        /// an empty DateTime parameter.
        /// </summary>
        public virtual ObjectResult<PS_GetUserPresence_Result> PS_GetUserPresence(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetUserPresence_Result>("PS_GetUserPresence", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Date-range call returning PS_GetUserAttendance_Result rows; it is built the same way as
        /// PS_GetUserPresence.
        /// </summary>
        public virtual ObjectResult<PS_GetUserAttendance_Result> PS_GetUserAttendance(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetUserAttendance_Result>("PS_GetUserAttendance", beginDateParameter, endDateParameter);
        }

        /// <summary>
        /// Takes a date range plus an int Frequency, like PS_GetNetworkUsage, with each null
        /// argument sent as an empty typed parameter.
        /// </summary>
        public virtual ObjectResult<PS_GetDetailedRamCpuAnalysis_Result> PS_GetDetailedRamCpuAnalysis(DateTime? beginDate, DateTime? endDate, int? frequency)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            var frequencyParameter = frequency.HasValue ?
                new ObjectParameter("Frequency", frequency) :
                new ObjectParameter("Frequency", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetDetailedRamCpuAnalysis_Result>("PS_GetDetailedRamCpuAnalysis", beginDateParameter, endDateParameter, frequencyParameter);
        }

        /// <summary>
        /// Same three-argument shape as PS_GetDetailedRamCpuAnalysis; the Daily and Hourly session
        /// variants above take only the two dates.
        /// </summary>
        public virtual ObjectResult<PS_GetConcurrentSessionsNumber_Result> PS_GetConcurrentSessionsNumber(DateTime? beginDate, DateTime? endDate, int? frequency)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            var frequencyParameter = frequency.HasValue ?
                new ObjectParameter("Frequency", frequency) :
                new ObjectParameter("Frequency", typeof(int));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetConcurrentSessionsNumber_Result>("PS_GetConcurrentSessionsNumber", beginDateParameter, endDateParameter, frequencyParameter);
        }

        /// <summary>
        /// Returns PS_GetApplicationUsage_Result rows, whose count and minutes columns are
        /// nullable, so callers must handle null NbOccurrences or UsageMinutes.
        /// </summary>
        public virtual ObjectResult<PS_GetApplicationUsage_Result> PS_GetApplicationUsage(DateTime? beginDate, DateTime? endDate)
        {
            var beginDateParameter = beginDate.HasValue ?
                new ObjectParameter("BeginDate", beginDate) :
                new ObjectParameter("BeginDate", typeof(DateTime));

            var endDateParameter = endDate.HasValue ?
                new ObjectParameter("EndDate", endDate) :
                new ObjectParameter("EndDate", typeof(DateTime));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<PS_GetApplicationUsage_Result>("PS_GetApplicationUsage", beginDateParameter, endDateParameter);
        }
    }
}
