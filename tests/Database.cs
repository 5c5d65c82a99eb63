using System.Data.Entity;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Services;
using ServerMonitoring.Stubs.SqlServerStandIn;

namespace ServerMonitoring.Tests;

/// <summary>
/// The database of the test run: the stand-in SQL Server on a fresh SQLite file that the settings
/// name, opened as the code opens it.
/// </summary>
public static class Database
{
    static Database()
    {
        DbConfiguration.SetConfiguration(new SqlServerStandInConfiguration());
        var file = Path.Combine(Path.GetTempPath(), $"servermonitoring-{Guid.NewGuid()}.db");
        Settings.Set("Database", "InstanceName", file);
    }

    public static ServerMonitoringEntities Open() => new ServerMonitoringEntities(DatabaseService.EntityConnectionString);

    /// <summary>Empties every table that the tests write.</summary>
    public static void Clear()
    {
        using var db = Open();
        foreach (var table in new[] { "Alert", "AlertHistory", "AlertServerAssignment", "AlertWarning", "AlertWebsiteAssignment", "DiskUsage", "Network", "NetWorkUsage", "Parameter", "Performance", "Process", "Report", "ReportSchedule", "Server", "SrvUser", "UseOfProcess", "WebResponse", "Website", "WebsiteAlertHistory", "WebsiteAlertWarning" })
        {
            db.Database.ExecuteSqlCommand($"DELETE FROM [{table}]");
        }
    }
}
