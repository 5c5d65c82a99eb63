/*
 * Runs the report stored procedures, called as methods of the database context, against rows that
 * each test writes itself and checks the figures they return. The constructor empties the database
 * and adds one server, and every later row points at that server's generated Id. Most tests call
 * AddSessions for a fixed set of process samples on the fixed Day, so that the expected counts,
 * durations and averages can be worked out by hand. Tests that read recent data take
 * DateTime.UtcNow instead. The last test checks which tables DatabaseService.ClearAllTables
 * empties and which it keeps.
 */
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Models;
using ServerMonitoring.Common.Services;
using Xunit;

namespace ServerMonitoring.Tests;

/// <summary>
/// The report procedures, called through ServerMonitoringEntities on rows that each test writes.
/// </summary>
public class ProcedureTests
{
    /// <summary>
    /// A fixed midnight, so that the hour and minute offsets used below fall into known time
    /// slices.
    /// </summary>
    private static readonly DateTime Day = new DateTime(2026, 3, 2);
    private readonly Server server;

    public ProcedureTests()
    {
        // xUnit creates a new instance for each test, so every test starts from an empty database
        // plus this one server.
        Database.Clear();
        server = Add(new Server { Name = "web01", Alias = "Web", UniqueId = "agent" });
    }

    /// <summary>
    /// Opens a short-lived context for each entity and saves it at once. The returned entity
    /// carries its generated Id, which later rows use as a foreign key.
    /// </summary>
    private static T Add<T>(T entity) where T : class
    {
        using var db = Database.Open();
        db.Set<T>().Add(entity);
        db.SaveChanges();
        return entity;
    }

    /// <summary>alice (session 1) at 10:00, 10:20 and 11:10 with nginx; bob (session 2) at 10:20 with bash.</summary>
    private (SrvUser alice, SrvUser bob, Process nginx, Process bash) AddSessions(DateTime day)
    {
        var alice = Add(new SrvUser { Name = "alice" });
        var bob = Add(new SrvUser { Name = "bob" });
        var nginx = Add(new Process { Name = "nginx" });
        var bash = Add(new Process { Name = "bash" });
        // Each sample derives its other figures from cpu: memory is cpu / 2 and bytes out is cpu *
        // 10. For example, the 8 % sample stores memory 4 and 80 bytes out per second, which the
        // detailed analysis test expects back.
        UseOfProcess Use(SrvUser user, int session, Process process, DateTime date, float cpu) => Add(new UseOfProcess { ServerId = server.Id, UserId = user.Id, SessionId = session, SessionStateId = 0, ProcessId = process.Id, Date = date, CpuUsage = cpu, MemoryUsage = cpu / 2, BytesInPerSecond = 10, BytesOutPerSecond = cpu * 10 });
        Use(alice, 1, nginx, day.AddHours(10), 4);
        Use(alice, 1, nginx, day.AddHours(10).AddMinutes(20), 8);
        Use(bob, 2, bash, day.AddHours(10).AddMinutes(20), 2);
        Use(alice, 1, nginx, day.AddHours(11).AddMinutes(10), 6);
        return (alice, bob, nginx, bash);
    }

    /// <summary>
    /// Session counts are expected per distinct session in each slice. Over the day there are 2
    /// sessions. By hour, 10:00 has sessions 1 and 2 and 11:00 has only session 1. In 15-minute
    /// slices, 10:00 has alice, 10:15 holds the 10:20 rows of both users, and 11:00 has alice.
    /// </summary>
    [Fact]
    public void SessionReportsCountTheSessionsOfEachSlice()
    {
        AddSessions(Day);
        using var db = Database.Open();

        var daily = Assert.Single(db.PS_GetConcurrentSessionsNumberDaily(Day, Day.AddDays(1)).ToList());
        Assert.Equal((Day, 2, "web01"), (daily.dt!.Value, daily.nbSessions!.Value, daily.ServerName));
        Assert.Equal(new[] { (Day.AddHours(10), 2), (Day.AddHours(11), 1) }, db.PS_GetConcurrentSessionsNumberHourly(Day, Day.AddDays(1)).AsEnumerable().Select(h => (h.dt!.Value, h.nbSessions!.Value)));
        Assert.Equal("Web", db.PS_GetConcurrentSessionsNumberHourly(Day, Day.AddDays(1)).First().ServerDisplayName);
        Assert.Equal(new[] { (Day.AddHours(10), 1), (Day.AddHours(10).AddMinutes(15), 2), (Day.AddHours(11), 1) },
            db.PS_GetConcurrentSessionsNumber(Day, Day.AddDays(1), 15).AsEnumerable().Select(s => (s.TimeSlice!.Value, s.nbSessions!.Value)));
        // A range with no rows yields an empty result rather than a row with a zero count.
        Assert.Empty(db.PS_GetConcurrentSessionsNumberDaily(Day.AddDays(1), Day.AddDays(2)));
        // PS_GetUserActivity is expected to return -1 here, not a row set.
        Assert.Equal(-1, db.PS_GetUserActivity(Day, Day.AddDays(1)));
    }

    /// <summary>
    /// A session's duration runs from its first to its last sample. Alice's samples go from 10:00
    /// to 11:10, giving 01:10:00. Bob's single sample gives 00:00:00. Both report "Active" for
    /// SessionStateId 0.
    /// </summary>
    [Fact]
    public void UserReportsGiveEachSessionAndDay()
    {
        AddSessions(Day);
        using var db = Database.Open();

        var presence = db.PS_GetUserPresence(Day, Day.AddDays(1)).ToList();
        Assert.Equal(new[] { ("alice", "Active", "01:10:00"), ("bob", "Active", "00:00:00") }, presence.Select(p => (p.Username, p.State, p.SessionDuration)));
        Assert.Equal((Day.AddHours(10), Day.AddHours(11).AddMinutes(10)), (presence[0].SessionStart!.Value, presence[0].SessionEnd!.Value));

        var attendance = db.PS_GetUserAttendance(Day, Day.AddDays(1)).ToList();
        Assert.Equal(new[] { ("alice", Day, "01:10:00"), ("bob", Day, "00:00:00") }, attendance.Select(a => (a.Username, a.Date!.Value, a.SessionDuration)));
    }

    [Fact]
    public void ConnectedUsersAreThoseOfTheLastDay()
    {
        // Uses the real clock because PS_GetConnectedUsers takes no date range.
        var now = DateTime.UtcNow;
        // Yesterday's sessions are written so that they can be filtered out below, leaving only
        // the new session.
        var (alice, _, _, _) = AddSessions(now.Date.AddDays(-1));
        var nginx = Add(new Process { Name = "top" });
        // Session 3 has samples 30 minutes apart, so its expected duration is 30 minutes, and it
        // is expected to have no SessionEnd.
        Add(new UseOfProcess { ServerId = server.Id, UserId = alice.Id, SessionId = 3, ProcessId = nginx.Id, Date = now.AddMinutes(-30) });
        Add(new UseOfProcess { ServerId = server.Id, UserId = alice.Id, SessionId = 3, ProcessId = nginx.Id, Date = now });

        using var db = Database.Open();
        // The extra minute on the filter keeps session 3, whose start is now minus 30 minutes, and
        // drops the older sessions.
        var connected = db.PS_GetConnectedUsers().ToList().Where(c => c.SessionStart > now.AddMinutes(-31)).ToList();
        var session = Assert.Single(connected);
        Assert.Equal(("alice", "Web", 1, 30, (int)server.Id), (session.UserName, session.ServerDisplayName, session.IsActive, session.SessionDurationInMinutes!.Value, session.ServerId));
        Assert.Null(session.SessionEnd);
    }

    [Fact]
    public void ProcessAndPerformanceReportsGiveTheirFigures()
    {
        AddSessions(Day);
        Add(new Performance { ServerId = server.Id, Date = Day.AddHours(10), CpuUsed = 12.5m, MemoryUsed = 40m, DiskReadUsage = 1m, DiskWriteUsage = 2m });
        // This row lies two days after Day, outside the queried range, so the performance report
        // is expected to return a single row.
        Add(new Performance { ServerId = server.Id, Date = Day.AddDays(2), CpuUsed = 99m });
        using var db = Database.Open();

        var performance = Assert.Single(db.PS_GetPerformancesByServer(Day, Day.AddDays(1)).ToList());
        Assert.Equal((Day.AddHours(10), 12.5m, 40m, "Web"), (performance.Date!.Value, performance.CpuUsed!.Value, performance.MemoryUsed!.Value, performance.ServerDisplayName));

        // The real-time view is expected to give one row, alice's nginx sample at 11:10: cpu 6 and
        // bytes out 6 * 10 = 60. Passing null instead of a server id gives the same single row.
        var live = Assert.Single(db.PS_GetProcessUsageRealTime(server.Id).ToList());
        Assert.Equal(("alice", "nginx", 6f, 60f, server.Id), (live.Username, live.ProcessName, live.CpuUsage!.Value, live.SentBytesPerSecond!.Value, live.ServerId));
        Assert.Single(db.PS_GetProcessUsageRealTime(null));

        // In 60-minute slices, alice's 10:00 slice holds cpu 4 and 8, so max 8 and average 6.
        // Memory is at most 8 / 2 = 4, and bytes sent are 40 and 80, so max 80 and average 60. Bob
        // at 10:00 and alice at 11:00 bring the total to 3 rows.
        var detail = db.PS_GetDetailedRamCpuAnalysis(Day, Day.AddDays(1), 60).ToList();
        var aliceAtTen = detail.Single(d => d.Username == "alice" && d.TimeSlice == Day.AddHours(10));
        Assert.Equal((8f, 6.0, 4f, 80f, 60.0), (aliceAtTen.MaxCpu!.Value, aliceAtTen.AvgCpu!.Value, aliceAtTen.MaxRam!.Value, aliceAtTen.MaxBytesSent!.Value, aliceAtTen.AvgBytesSent!.Value));
        Assert.Equal(3, detail.Count);

        // Usage minutes span from first to last occurrence. nginx runs from 10:00 to 11:10 with 3
        // samples, giving 70 minutes. bash has a single sample, giving 0.
        var usage = db.PS_GetApplicationUsage(Day, Day.AddDays(1)).ToList();
        Assert.Equal(new[] { ("bash", "bob", 1, 0m, "00:00:00"), ("nginx", "alice", 3, 70m, "01:10:00") }, usage.Select(u => (u.Process, u.UserName, u.NbOccurrences!.Value, u.UsageMinutes!.Value, u.UsageFormatted)));
    }

    [Fact]
    public void NetworkUsageIsAveragedBySlice()
    {
        // This test does not call AddSessions. It writes three samples for one interface.
        var eth0 = Add(new Network { Name = "eth0" });
        Add(new NetWorkUsage { ServerId = server.Id, NetworkId = eth0.Id, Date = Day.AddHours(10), BytesIn = 100, BytesOut = 10 });
        Add(new NetWorkUsage { ServerId = server.Id, NetworkId = eth0.Id, Date = Day.AddHours(10).AddMinutes(10), BytesIn = 300, BytesOut = 30 });
        Add(new NetWorkUsage { ServerId = server.Id, NetworkId = eth0.Id, Date = Day.AddHours(10).AddMinutes(40), BytesIn = 50, BytesOut = 5 });
        using var db = Database.Open();

        // In 30-minute slices, the 10:00 slice averages 100 and 300 bytes in, giving 200, and 10
        // and 30 bytes out, giving 20. The 10:30 slice holds only the 10:40 sample, 50 and 5.
        var slices = db.PS_GetNetworkUsage(Day, Day.AddDays(1), 30).ToList();
        Assert.Equal(new[] { (Day.AddHours(10), 200.0, 20.0), (Day.AddHours(10).AddMinutes(30), 50.0, 5.0) }, slices.Select(s => (s.TimeSlice!.Value, s.ReceivedBytes!.Value, s.SentBytes!.Value)));
        Assert.All(slices, s => Assert.Equal(("eth0", "web01", "Web"), (s.NetworkName, s.ServerName, s.ServerDisplayName)));
    }

    [Fact]
    public void WebsiteReportsGiveAvailabilityCodesAndTimes()
    {
        // Five checks are written: two alive and three down, one of them with no status code. The
        // figures below are worked from these rows.
        var site = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        void Check(DateTime date, bool alive, short? code, int time) => Add(new WebResponse { WebsiteId = site.Id, Date = date, IsAlive = alive, HttpStatusCode = code, ResponseTime = time });
        Check(Day.AddHours(10), true, 200, 100);
        Check(Day.AddHours(10).AddMinutes(10), false, 503, 300);
        Check(Day.AddHours(10).AddMinutes(20), false, null, 0);
        Check(Day.AddHours(10).AddMinutes(30), true, 200, 200);
        Check(Day.AddHours(11), false, 500, 400);
        using var db = Database.Open();

        var checks = db.PS_GetWebsitesAvailability(Day, Day.AddDays(1)).ToList();
        Assert.Equal(new[] { true, false, false, true, false }, checks.Select(c => c.IsAlive));
        Assert.Equal(("site", "http://127.0.0.1/", Day.AddHours(10)), (checks[0].WebsiteName, checks[0].Url, checks[0].Date));
        // Hourly availability is the share of alive checks. The 10:00 hour has 2 of 4 alive,
        // giving 0.5. The 11:00 hour has its only check down, giving 0.
        Assert.Equal(new[] { (Day.AddHours(10), 0.5m), (Day.AddHours(11), 0m) }, db.PS_GetWebsitesAvailabilityHourly(Day, Day.AddDays(1)).AsEnumerable().Select(h => (h.Date!.Value, h.IsAlive!.Value)));

        // The check with a null status code is expected not to appear. The other four group into
        // 200 twice, 500 once and 503 once, each with its reason phrase.
        var codes = db.PS_GetWebsitesResponsecodes(Day, Day.AddDays(1)).ToList();
        Assert.Equal(new[] { ((short)200, 2, "OK"), ((short)500, 1, "Internal Server Error"), ((short)503, 1, "Service Unavailable") }, codes.Select(c => (c.ResponseCode, c.NbResponses!.Value, c.ResponseLib)));

        // Uptime of 40 matches 2 alive checks out of 5, and downtime is 60. The average response
        // time is (100 + 300 + 0 + 200 + 400) / 5 = 200. The latest is the 11:00 check at 400, and
        // 2 checks have status 200.
        var statistics = Assert.Single(db.PS_GetWebsiteStatistics(Day, (int)DateModeEnum.Custom, Day.AddDays(1), "site").ToList());
        Assert.Equal((40m, 60m, 2, 20m), (statistics.Uptime, statistics.DownTime, statistics.NumberOfOutages, statistics.TotalOutagesDuration));
        Assert.Equal((400, 200, 0, 400, 5, 2), (statistics.LatestResponseTime, statistics.AverageResponseTime, statistics.MinimumResponseTime, statistics.MaximumResponseTime, statistics.NbResponses, statistics.HttpOkResponses));
        // With LastHour and null dates, the range follows the clock, so the fixed-day rows are
        // left out and the result is expected to be a single row of zeros.
        var none = Assert.Single(db.PS_GetWebsiteStatistics(null, (int)DateModeEnum.LastHour, null, "site").ToList());
        Assert.Equal((0m, 0), (none.Uptime, none.NbResponses));

        // The Custom range gives one row for the single day, with its date formatted as
        // yyyy-MM-dd.
        var times = Assert.Single(db.PS_GetWebsitePerformances(Day, (int)DateModeEnum.Custom, Day.AddDays(1)).ToList());
        Assert.Equal(("2026-03-02", "site", 400, 0, 200), (times.Date, times.WebsiteName, times.MaximumResponseTime, times.MinimumResponseTime, times.AverageResponseTime));
    }

    [Fact]
    public void HeatmapAndDateModesCoverRecentDays()
    {
        var site = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        var now = DateTime.UtcNow;
        // Two checks in the last ten minutes, one alive and one down, give the expected 50 %
        // heatmap cell for today. The check 40 days old is expected to stay out of the heatmap.
        Add(new WebResponse { WebsiteId = site.Id, Date = now.AddMinutes(-10), IsAlive = true, HttpStatusCode = 200, ResponseTime = 100 });
        Add(new WebResponse { WebsiteId = site.Id, Date = now.AddMinutes(-5), IsAlive = false, ResponseTime = 300 });
        Add(new WebResponse { WebsiteId = site.Id, Date = now.AddDays(-40), IsAlive = true, ResponseTime = 900 });
        using var db = Database.Open();

        var cell = Assert.Single(db.PS_WebsitesAvailabilityHeatmap().ToList());
        Assert.Equal(("site", 50m, now.Date), (cell.WebsiteName, cell.Availability!.Value, cell.Date!.Value));
        // Only the two recent checks fall inside LastHour.
        Assert.Equal(2, Assert.Single(db.PS_GetWebsiteStatistics(null, (int)DateModeEnum.LastHour, null, "site").ToList()).NbResponses);
        // Last90Days is expected to reach the 40-day-old check, which is picked out by its
        // formatted date.
        Assert.Equal(900, Assert.Single(db.PS_GetWebsitePerformances(null, (int)DateModeEnum.Last90Days, null).ToList(), p => p.Date == now.AddDays(-40).ToString("yyyy-MM-dd")).MaximumResponseTime);
        // Last7Days leaves out the old check and groups the two recent ones into one row whose
        // maximum is 300.
        Assert.Equal(300, Assert.Single(db.PS_GetWebsitePerformances(null, (int)DateModeEnum.Last7Days, null).ToList()).MaximumResponseTime);
    }

    [Fact]
    public void ClearAllTablesEmptiesTheCollectedDataOnly()
    {
        AddSessions(Day);
        var site = Add(new Website { Name = "site", Url = "http://127.0.0.1/" });
        var alert = Add(new Alert { Type = 1, Threshold = 1 });
        Add(new AlertServerAssignment { AlertId = alert.Id, ServerId = server.Id });
        Add(new Report { Name = "weekly" });
        Add(new Performance { ServerId = server.Id, Date = Day });
        Add(new DiskUsage { ServerId = server.Id, Date = Day, DiskName = "/" });
        // NetworkId 1 is written directly, without adding a Network row.
        Add(new NetWorkUsage { ServerId = server.Id, NetworkId = 1, Date = Day });
        Add(new WebResponse { WebsiteId = site.Id, Date = Day });
        Add(new AlertWarning { ServerId = server.Id, AlertId = alert.Id });
        Add(new AlertHistory { ServerId = server.Id, AlertId = alert.Id, AlertBegin = Day });
        Add(new WebsiteAlertWarning { WebsiteId = site.Id, AlertId = alert.Id });
        Add(new WebsiteAlertHistory { WebsiteId = site.Id, AlertId = alert.Id, AlertBegin = Day });

        DatabaseService.ClearAllTables();

        using var db = Database.Open();
        // The nine tables of collected measures and alert states are expected to be empty
        // afterwards.
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 }, new[] { db.Performance.Count(), db.DiskUsage.Count(), db.NetWorkUsage.Count(), db.UseOfProcess.Count(), db.WebResponse.Count(), db.AlertWarning.Count(), db.AlertHistory.Count(), db.WebsiteAlertWarning.Count(), db.WebsiteAlertHistory.Count() });
        // Servers, websites, alerts, their assignments, reports, users and processes are expected
        // to keep their rows. The AlertType count of 11 is expected even though this test adds no
        // AlertType rows.
        Assert.Equal(new[] { 1, 1, 1, 1, 1, 2, 2, 11 }, new[] { db.Server.Count(), db.Website.Count(), db.Alert.Count(), db.AlertServerAssignment.Count(), db.Report.Count(), db.SrvUser.Count(), db.Process.Count(), db.AlertType.Count() });
    }
}
