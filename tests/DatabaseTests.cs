/*
 * Runs the data-access helpers of DatabaseService and AlertNotificationHelper against the test
 * database from Database. Each test adds rows directly through the entity context, then checks
 * them through the helpers or by reading the tables back. xUnit creates a new instance for every
 * test, so the constructor empties every written table first and each test starts with no rows;
 * many assertions depend on this because they use Single or exact counts. Every row is saved
 * through Add, which opens its own context, so setup and the code under test never share tracked
 * entities.
 */
using System.Data.Entity;
using ServerMonitoring.Common;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Facades;
using ServerMonitoring.Common.Models;
using ServerMonitoring.Common.Services;
using Xunit;

namespace ServerMonitoring.Tests;

public class DatabaseTests
{
    public DatabaseTests() => Database.Clear();

    /// <summary>
    /// Saves one entity in a short-lived context and returns the same object, whose key the save
    /// has filled in, so later rows can refer to it by Id. The entity is no longer tracked once
    /// that context is disposed.
    /// </summary>
    private static T Add<T>(T entity) where T : class
    {
        using var db = Database.Open();
        db.Set<T>().Add(entity);
        db.SaveChanges();
        return entity;
    }

    /// <summary>
    /// Fills the columns a server row needs besides its name. The name is also used as UniqueId, so
    /// tests that add two servers give them different names.
    /// </summary>
    private static Server AddServer(string name = "web01") => Add(new Server { Name = name, UniqueId = name, Certificate = new byte[] { 1, 2, 3 }, OperatingSystemId = 2 });

    /// <summary>
    /// Writes one row into each table the tests use, parents first, so that child rows can point at
    /// the keys generated for their parents.
    /// </summary>
    [Fact]
    public void RowsOfEachWrittenTableAreAddedReadBackAndUpdated()
    {
        var date = new DateTime(2026, 5, 1, 10, 0, 0);
        var server = AddServer();
        var website = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        var alert = Add(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 80, MinutesBeforeFiring = 5 });
        var process = Add(new Process { Name = "nginx", DisplayName = "web server" });
        var user = Add(new SrvUser { Name = "alice" });
        var network = Add(new Network { Name = "eth0" });
        var report = Add(new Report { Name = "weekly", FileName = "weekly", FilePath = "reports" });
        // rows keeps every saved entity, parents and children alike, for the update pass further
        // down.
        var rows = new object[]
        {
            Add(new Performance { ServerId = server.Id, CpuUsed = 12.5m, MemoryUsed = 40m, Date = date }),
            Add(new DiskUsage { ServerId = server.Id, DiskName = "/", Usage = 42, Date = date }),
            Add(new UseOfProcess { ServerId = server.Id, ProcessId = process.Id, UserId = user.Id, SessionStateId = 0, CpuUsage = 1.5f, Date = date }),
            Add(new NetWorkUsage { ServerId = server.Id, NetworkId = network.Id, BytesIn = 100, BytesOut = 50, Date = date }),
            Add(new AlertServerAssignment { AlertId = alert.Id, ServerId = server.Id }),
            Add(new AlertWebsiteAssignment { AlertId = alert.Id, WebsiteId = website.Id }),
            Add(new AlertWarning { AlertId = alert.Id, ServerId = server.Id, FirstWarningDate = date }),
            Add(new AlertHistory { AlertId = alert.Id, ServerId = server.Id, AlertName = "cpu", AlertBegin = date }),
            Add(new WebsiteAlertWarning { AlertId = alert.Id, WebsiteId = website.Id, FirstWarningDate = date }),
            Add(new WebsiteAlertHistory { AlertId = alert.Id, WebsiteId = website.Id, AlertName = "down", AlertBegin = date }),
            Add(new WebResponse { WebsiteId = website.Id, Date = date, ResponseTime = 120, HttpStatusCode = 200, IsAlive = true }),
            Add(new ReportSchedule { ReportId = report.Id, FirstSend = date, PeriodicityId = 5, ReceiverEmails = "a@example.com", IsEnabled = 1 }),
            server, website, alert, process, user, network, report,
        };

        // Reading the rows back checks that each column type survives the round trip: decimal,
        // float, a byte array, a bool and a byte flag.
        using (var db = Database.Open())
        {
            Assert.Equal(12.5m, db.Performance.Single().CpuUsed);
            Assert.Equal(42, db.DiskUsage.Single().Usage);
            Assert.Equal(1.5f, db.UseOfProcess.Single().CpuUsage);
            Assert.Equal(100f, db.NetWorkUsage.Single().BytesIn);
            Assert.Equal(date, db.AlertHistory.Single().AlertBegin);
            Assert.Equal("web server", db.Process.Single().DisplayName);
            Assert.Equal(new byte[] { 1, 2, 3 }, db.Server.Single().Certificate);
            Assert.True(db.WebResponse.Single().IsAlive);
            Assert.Equal((byte)1, db.ReportSchedule.Single().IsEnabled);
        }

        // Each entity must have received a nonzero Id when saved. Reflection then changes the
        // first DateTime or nullable DateTime property it finds and any Name property.
        // SingleUpdate writes the untracked entity back through a fresh context; types with
        // neither property are written back unchanged.
        foreach (var row in rows)
        {
            var id = row.GetType().GetProperty("Id")!;
            Assert.NotEqual(0L, Convert.ToInt64(id.GetValue(row)));
            var dateProperty = row.GetType().GetProperties().FirstOrDefault(p => p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?));
            var nameProperty = row.GetType().GetProperty("Name");
            dateProperty?.SetValue(row, date.AddDays(1));
            nameProperty?.SetValue(row, "renamed");
            using var db = Database.Open();
            db.SingleUpdate(row);
        }

        // The WebsiteAlertHistory and ReportSchedule checks show that AlertBegin and FirstSend
        // were the date properties reflection picked.
        using (var db = Database.Open())
        {
            Assert.Equal(date.AddDays(1), db.Performance.Single().Date);
            Assert.Equal(date.AddDays(1), db.WebsiteAlertHistory.Single().AlertBegin);
            Assert.Equal(date.AddDays(1), db.ReportSchedule.Single().FirstSend);
            Assert.Equal("renamed", db.Server.Single().Name);
            Assert.Equal("renamed", db.Network.Single().Name);
        }
    }

    /// <summary>
    /// Each lookup is checked by id and, where it exists, by name; a name that matches nothing
    /// gives null.
    /// </summary>
    [Fact]
    public void LookupsFindRowsByIdAndName()
    {
        var server = AddServer();
        var website = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        // A website at DBInstallationFacad.ExampleWebsiteUrl sits next to the real one, yet
        // GetWebsiteCount returns 1, so the count leaves out that example site.
        Add(new Website { Name = "example", Url = DBInstallationFacad.ExampleWebsiteUrl });
        var network = Add(new Network { Name = "eth0" });
        var process = Add(new Process { Name = "nginx" });
        var report = Add(new Report { Name = "weekly", FileName = "weekly", FilePath = "reports" });
        var schedule = Add(new ReportSchedule { ReportId = report.Id, FirstSend = DateTime.UtcNow, PeriodicityId = 5 });
        var alert = Add(new Alert { Type = (int)AlertTypeEnum.Memory, Threshold = 50 });
        Add(new AlertServerAssignment { AlertId = alert.Id, ServerId = server.Id });
        Add(new AlertWebsiteAssignment { AlertId = alert.Id, WebsiteId = website.Id });

        Assert.Equal("web01", DatabaseService.GetServer(server.Id).Name);
        Assert.Equal(server.Id, DatabaseService.GetServer("web01").Id);
        Assert.Null(DatabaseService.GetServer("other"));
        Assert.Equal("site", DatabaseService.GetWebsite(website.Id).Name);
        Assert.Equal(website.Id, DatabaseService.GetWebsite("site").Id);
        Assert.Equal("eth0", DatabaseService.GetNetwork(network.Id).Name);
        Assert.Equal(network.Id, DatabaseService.GetNetwork("eth0").Id);
        Assert.Equal("nginx", DatabaseService.GetProcess(process.Id).Name);
        Assert.Equal("weekly", DatabaseService.GetReport(report.Id).Name);
        // A report is found by its name together with its folder.
        Assert.Equal(report.Id, DatabaseService.GetReport("weekly", "reports").Id);
        Assert.Equal(schedule.Id, DatabaseService.GetReportSchedule(schedule.Id).Id);
        Assert.Equal(schedule.Id, DatabaseService.GetReportSchedule(report.Id, schedule.Id).Id);
        // Passing a report id makes GetReportSchedule check that the schedule belongs to that
        // report; any other report id gives null.
        Assert.Null(DatabaseService.GetReportSchedule(report.Id + 1, schedule.Id));
        // The CPU alert type has "%" as its unit, and exactly eight periodicities exist.
        Assert.Equal("%", DatabaseService.GetAlertType((int)AlertTypeEnum.Cpu).Unit);
        Assert.Equal(50, DatabaseService.GetAlert(alert.Id).Threshold);
        Assert.Equal(server.Id, Assert.Single(DatabaseService.GetAlertServerAssignments(alert.Id)).ServerId);
        Assert.Equal(website.Id, Assert.Single(DatabaseService.GetAlertWebsiteAssignments(alert.Id)).WebsiteId);
        Assert.Equal(8, DatabaseService.GetPeriodicities().Count());
        Assert.Equal(1, DatabaseService.GetServerCount());
        Assert.Equal(1, DatabaseService.GetWebsiteCount());
    }

    /// <summary>
    /// Adding an alert reuses an existing alert with the same settings and skips assignments that
    /// already exist. The first call creates the 80 % CPU alert for web01. The second finds that
    /// alert and only assigns web02. The third creates a 90 % alert for web02, and the second
    /// website call adds nothing. The result is three alerts and three server assignments.
    /// </summary>
    [Fact]
    public void AlertsAreAssignedOnceAndFoundByType()
    {
        var first = AddServer("web01");
        var second = AddServer("web02");
        var website = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });

        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 80, MinutesBeforeFiring = 5 }, new List<short> { first.Id });
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 80, MinutesBeforeFiring = 5 }, new List<short> { first.Id, second.Id });
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 90, MinutesBeforeFiring = 5 }, new List<short> { second.Id });
        DatabaseService.AddWebsiteAlert(new Alert { Type = (int)AlertTypeEnum.WebsiteDownTime, Threshold = 10, MinutesBeforeFiring = 1 }, new List<int> { website.Id });
        DatabaseService.AddWebsiteAlert(new Alert { Type = (int)AlertTypeEnum.WebsiteDownTime, Threshold = 10, MinutesBeforeFiring = 1 }, new List<int> { website.Id });

        using (var db = Database.Open())
        {
            Assert.Equal(3, db.Alert.Count());
            Assert.Equal(3, db.AlertServerAssignment.Count());
            Assert.Equal(1, db.AlertWebsiteAssignment.Count());
        }
        Assert.Single(DatabaseService.GetServerAlerts(first.Id));
        // The type filter narrows a server's alerts: web02 has both CPU alerts and no memory
        // alert.
        Assert.Equal(new[] { 80.0, 90.0 }, DatabaseService.GetServerAlerts(second.Id, AlertTypeEnum.Cpu).Select(a => a.Threshold).OrderBy(t => t));
        Assert.Empty(DatabaseService.GetServerAlerts(second.Id, AlertTypeEnum.Memory));
        Assert.Single(DatabaseService.GetWebsiteAlerts(website.Id, AlertTypeEnum.WebsiteDownTime));
        Assert.Empty(DatabaseService.GetWebsiteAlerts(website.Id, AlertTypeEnum.WebsiteResponseTime));
        Assert.Single(DatabaseService.GetWebsiteAlerts(website.Id));
    }

    /// <summary>
    /// Even with zero minutes before firing, the first report of 20 minutes down against a
    /// threshold of 10 only records a warning with no firing date. The second call sets the firing
    /// date and writes a history row carrying the website's name.
    /// </summary>
    [Fact]
    public void WebsiteAlertWarnsThenFiresWithItsDate()
    {
        var website = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        DatabaseService.AddWebsiteAlert(new Alert { Type = (int)AlertTypeEnum.WebsiteDownTime, Threshold = 10, MinutesBeforeFiring = 0 }, new List<int> { website.Id });

        AlertNotificationHelper.SendWebsiteDownTimeAlertNotification(website.Id, 20);
        using (var db = Database.Open())
        {
            Assert.Null(db.WebsiteAlertWarning.Single().FiringDate);
        }
        AlertNotificationHelper.SendWebsiteDownTimeAlertNotification(website.Id, 20);

        using (var db = Database.Open())
        {
            Assert.NotNull(db.WebsiteAlertWarning.Single().FiringDate);
            Assert.Equal("site", db.WebsiteAlertHistory.Single().WebsiteName);
        }
    }

    /// <summary>
    /// A new server gets six default alerts, two on memory and one on CPU, each with email enabled.
    /// </summary>
    [Fact]
    public void DefaultServerAlertsAreAssigned()
    {
        var server = AddServer();
        DatabaseService.AddDefaultServerAlerts(server.Id);

        var alerts = DatabaseService.GetServerAlerts(server.Id);
        Assert.Equal(6, alerts.Count);
        Assert.Equal(2, DatabaseService.GetServerAlerts(server.Id, AlertTypeEnum.Memory).Count);
        Assert.Single(DatabaseService.GetServerAlerts(server.Id, AlertTypeEnum.Cpu));
        Assert.All(alerts, a => Assert.True(a.IsEmailEnabled));
    }

    /// <summary>
    /// Two servers and two websites get the same set of dependent rows. Deleting one of each must
    /// leave only the other's row in every table; the server is deleted by id, the website by name.
    /// </summary>
    [Fact]
    public void DeletingAServerOrWebsiteRemovesItsRowsOnly()
    {
        var date = DateTime.UtcNow;
        var gone = AddServer("gone");
        var kept = AddServer("kept");
        var alert = Add(new Alert { Type = 1, Threshold = 1 });
        foreach (var server in new[] { gone, kept })
        {
            Add(new DiskUsage { ServerId = server.Id, DiskName = "/", Date = date });
            Add(new NetWorkUsage { ServerId = server.Id, NetworkId = 1, Date = date });
            Add(new Performance { ServerId = server.Id, Date = date });
            Add(new UseOfProcess { ServerId = server.Id, Date = date });
            Add(new AlertWarning { ServerId = server.Id, AlertId = alert.Id });
            Add(new AlertServerAssignment { ServerId = server.Id, AlertId = alert.Id });
        }
        var goneSite = Add(new Website { Name = "gone", Url = "http://127.0.0.1/a" });
        var keptSite = Add(new Website { Name = "kept", Url = "http://127.0.0.1/b" });
        foreach (var site in new[] { goneSite, keptSite })
        {
            Add(new WebResponse { WebsiteId = site.Id, Date = date });
            Add(new WebsiteAlertWarning { WebsiteId = site.Id, AlertId = alert.Id });
            Add(new WebsiteAlertHistory { WebsiteId = site.Id, AlertId = alert.Id, AlertBegin = date });
            Add(new AlertWebsiteAssignment { WebsiteId = site.Id, AlertId = alert.Id });
        }

        DatabaseService.DeleteServerData(gone.Id);
        DatabaseService.DeleteWebsiteData("gone");

        using var db = Database.Open();
        Assert.Equal(kept.Id, db.Server.Single().Id);
        // In each dependent table the only ServerId left is that of the kept server.
        Assert.All(new IEnumerable<short>[] { db.DiskUsage.Select(r => r.ServerId), db.NetWorkUsage.Select(r => r.ServerId), db.Performance.Select(r => r.ServerId), db.UseOfProcess.Select(r => r.ServerId), db.AlertWarning.Select(r => r.ServerId), db.AlertServerAssignment.Select(r => r.ServerId) },
            ids => Assert.Equal(kept.Id, Assert.Single(ids)));
        Assert.Equal(keptSite.Id, db.Website.Single().Id);
        Assert.All(new IEnumerable<int>[] { db.WebResponse.Select(r => r.WebsiteId), db.WebsiteAlertWarning.Select(r => r.WebsiteId), db.WebsiteAlertHistory.Select(r => r.WebsiteId), db.AlertWebsiteAssignment.Select(r => r.WebsiteId) },
            ids => Assert.Equal(keptSite.Id, Assert.Single(ids)));
    }

    /// <summary>
    /// The report's .pdf and .docx files are created before its row exists, named after FileName
    /// and placed in its FilePath under DBInstallationFacad.InstallPath.
    /// </summary>
    [Fact]
    public void DeleteReportRemovesItsSchedulesAndFiles()
    {
        var folder = Path.Combine(DBInstallationFacad.InstallPath, "reports");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "weekly.pdf"), "pdf");
        File.WriteAllText(Path.Combine(folder, "weekly.docx"), "docx");
        var report = Add(new Report { Name = "weekly", FileName = "weekly", FilePath = "reports" });
        var other = Add(new Report { Name = "daily", FileName = "daily", FilePath = "reports" });
        Add(new ReportSchedule { ReportId = report.Id, FirstSend = DateTime.UtcNow, PeriodicityId = 5 });
        Add(new ReportSchedule { ReportId = other.Id, FirstSend = DateTime.UtcNow, PeriodicityId = 5 });

        // Deleting by id removes the report row, its schedules and both files, while the other
        // report and its schedule stay.
        DatabaseService.DeleteReport(report.Id);

        using var db = Database.Open();
        Assert.Equal(other.Id, db.Report.Single().Id);
        Assert.Equal(other.Id, db.ReportSchedule.Single().ReportId);
        Assert.False(File.Exists(Path.Combine(folder, "weekly.pdf")));
        Assert.False(File.Exists(Path.Combine(folder, "weekly.docx")));
    }

    /// <summary>
    /// Only usage rows whose process is blacklisted are deleted; rows for watched processes stay.
    /// </summary>
    [Fact]
    public void BlacklistedProcessUseIsDeleted()
    {
        var server = AddServer();
        var blacklisted = Add(new Process { Name = "kworker", IsBlacklisted = true });
        var watched = Add(new Process { Name = "nginx" });
        Add(new UseOfProcess { ServerId = server.Id, ProcessId = blacklisted.Id, Date = DateTime.UtcNow });
        Add(new UseOfProcess { ServerId = server.Id, ProcessId = watched.Id, Date = DateTime.UtcNow });

        DatabaseService.DeleteBlacklistedProcessData();

        using var db = Database.Open();
        Assert.Equal(watched.Id, db.UseOfProcess.Single().ProcessId);
    }

    /// <summary>
    /// Each table gets eight hourly rows, from midnight to 7:00.
    /// </summary>
    [Fact]
    public void ClearTableDataRemovesTheOldestShare()
    {
        var server = AddServer();
        var start = new DateTime(2026, 1, 1);
        for (int i = 0; i < 8; i++)
        {
            Add(new Performance { ServerId = server.Id, Date = start.AddHours(i) });
            Add(new UseOfProcess { ServerId = server.Id, Date = start.AddHours(i) });
            Add(new NetWorkUsage { ServerId = server.Id, NetworkId = 1, Date = start.AddHours(i) });
            Add(new WebResponse { WebsiteId = 1, Date = start.AddHours(i) });
        }

        // A share of 0.25 removes the oldest quarter: 8 × 0.25 = 2 rows. The earliest remaining
        // date is therefore 2:00, and six rows are left in each table.
        DatabaseService.ClearTableData(0.25);

        using var db = Database.Open();
        Assert.Equal(start.AddHours(2), db.Performance.Min(p => p.Date));
        Assert.Equal(6, db.UseOfProcess.Count());
        Assert.Equal(start.AddHours(2), db.NetWorkUsage.Min(p => p.Date));
        Assert.Equal(start.AddHours(2), db.WebResponse.Min(p => p.Date));
    }

    /// <summary>
    /// An alert counts as started when it began within the last minute and as ended when it ended
    /// within it. The rows that began or ended 5 or 10 minutes ago appear in neither list.
    /// </summary>
    [Fact]
    public void StartedAndEndedAlertsAreThoseOfTheLastMinute()
    {
        var now = DateTime.UtcNow;
        var started = Add(new AlertHistory { AlertBegin = now });
        Add(new AlertHistory { AlertBegin = now.AddMinutes(-10) });
        var ended = Add(new AlertHistory { AlertBegin = now.AddMinutes(-10), AlertEnd = now });
        Add(new AlertHistory { AlertBegin = now.AddMinutes(-10), AlertEnd = now.AddMinutes(-5) });

        Assert.Equal(started.Id, Assert.Single(DatabaseService.GetStartedAlerts()).Id);
        Assert.Equal(ended.Id, Assert.Single(DatabaseService.GetEndedAlerts()).Id);
    }

    /// <summary>
    /// With no responses at all the result is close to zero minutes. After that, only a response
    /// with status 200 that is also alive counts as a good answer. The 500 from five minutes ago
    /// and the dead 200 from two minutes ago are skipped, so the result is the 30 minutes since the
    /// oldest row.
    /// </summary>
    [Fact]
    public void MinutesSinceLastAliveResponseCountsFromTheLastGoodAnswer()
    {
        var site = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        Assert.InRange(DatabaseService.GetMinutesSinceLastAliveResponse(site.Id), 0, 0.1);

        Add(new WebResponse { WebsiteId = site.Id, Date = DateTime.UtcNow.AddMinutes(-30), HttpStatusCode = 200, IsAlive = true });
        Add(new WebResponse { WebsiteId = site.Id, Date = DateTime.UtcNow.AddMinutes(-5), HttpStatusCode = 500, IsAlive = true });
        Add(new WebResponse { WebsiteId = site.Id, Date = DateTime.UtcNow.AddMinutes(-2), HttpStatusCode = 200, IsAlive = false });

        Assert.InRange(DatabaseService.GetMinutesSinceLastAliveResponse(site.Id), 29.9, 30.1);
    }

    /// <summary>
    /// The database views join ids to names. The server alert view shows the alert type's label,
    /// its unit and the assigned server names; the website view shows the type label and site
    /// names; the schedule view shows the periodicity and date mode as their enum names.
    /// </summary>
    [Fact]
    public void ViewsJoinTheirRows()
    {
        var server = AddServer();
        var site = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        DatabaseService.AddServerAlert(new Alert { Type = (int)AlertTypeEnum.Cpu, Threshold = 80, MinutesBeforeFiring = 5 }, new List<short> { server.Id });
        DatabaseService.AddWebsiteAlert(new Alert { Type = (int)AlertTypeEnum.WebsiteResponseTime, Threshold = 500, MinutesBeforeFiring = 5 }, new List<int> { site.Id });
        var report = Add(new Report { Name = "weekly" });
        Add(new ReportSchedule { ReportId = report.Id, FirstSend = DateTime.UtcNow, PeriodicityId = (int)PeriodicityEnum.EveryWeek, DateModeId = (int)DateModeEnum.Last7Days });
        var now = DateTime.UtcNow;
        // User 1 has two rows and user 2 has one, so the connected-users view reports 2 for web01,
        // counting user 1 only once.
        Add(new UseOfProcess { ServerId = server.Id, UserId = 1, Date = now.AddMinutes(-1) });
        Add(new UseOfProcess { ServerId = server.Id, UserId = 1, Date = now });
        Add(new UseOfProcess { ServerId = server.Id, UserId = 2, Date = now });

        using var db = Database.Open();
        var serverAlert = db.GetAlerts.Single();
        Assert.Equal(("CPU usage", "%", "web01"), (serverAlert.Alert, serverAlert.Unit, serverAlert.Server_Names));
        var websiteAlert = db.GetWebsiteAlerts.Single();
        Assert.Equal(("Website response time", "site"), (websiteAlert.Alert, websiteAlert.Website_Names));
        var schedule = db.GetReportSchedules.Single();
        Assert.Equal(("EveryWeek", "Last7Days"), (schedule.Periodicity, schedule.DateMode));
        var users = db.GetConnectedUsers.Single();
        Assert.Equal(("web01", 2), (users.ServerName, users.NbUsers));
    }
}
