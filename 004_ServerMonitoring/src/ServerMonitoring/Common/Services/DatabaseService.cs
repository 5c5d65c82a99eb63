/*
 * Provides the monitoring database access as one static class: entity lookups, cascading deletes,
 * alert setup, retention cleanup and raw SQL catalog reads. Each method that uses Entity Framework
 * opens its own ServerMonitoringEntities context from EntityConnectionString, which is built once
 * from the DBInstallationFacad settings and then reused. The raw ADO.NET reads use
 * DBInstallationFacad.ConnectionString instead. Reads use AsNoTracking, so returned entities are
 * detached once the method returns. Deletes mostly go through Z.EntityFramework.Plus batch Delete,
 * which runs as SQL immediately, and dependent rows are removed before the rows they reference.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using ServerMonitoring.Common.Entities.DataModels;
using ServerMonitoring.Common.Facades;
using ServerMonitoring.Common.Models;
using log4net;
using Z.EntityFramework.Plus;
using AlertType = ServerMonitoring.Common.Entities.DataModels.AlertType;
using Process = ServerMonitoring.Common.Entities.DataModels.Process;

namespace ServerMonitoring.Common.Services {
  internal static class DatabaseService {
    /// <summary>
    /// Rows per DELETE statement for the batched deletes, so large measurement tables are removed
    /// in chunks of this size rather than in one statement.
    /// </summary>
    private const Int32 DeleteBatchSize = 5000;
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// MemoryCache.Default is shared by the whole process, so keys stored here, such as the one in
    /// ReadDBDataFile, are visible to and can be evicted by any other code using the default cache.
    /// </summary>
    private static readonly MemoryCache memoryCache = MemoryCache.Default;
    /// <summary>
    /// Starts at one minute and can be changed through CacheLifetime; as a static field the value
    /// is process-wide.
    /// </summary>
    private static TimeSpan cacheLifetime = TimeSpan.FromMinutes(1.0);
    /// <summary>
    /// Filled lazily by EntityConnectionString; null or empty means the string has not been built
    /// yet.
    /// </summary>
    private static String entityConnectionString;

    internal static TimeSpan CacheLifetime {
      get { return cacheLifetime; }
      set { cacheLifetime = value; }
    }

    internal static MemoryCache Cache {
      get { return memoryCache; }
    }

    /// <summary>
    /// Returns true when a connection opens with the given string, and the connection is disposed
    /// straight away. Any exception, including a malformed string rejected by the SqlConnection
    /// constructor inside the try, gives false with the exception message in errorMessage. On
    /// success errorMessage is empty.
    /// </summary>
    internal static bool TestConnection(String connectionString, out String errorMessage) {
      try {
        using (SqlConnection connection = new SqlConnection(connectionString)) {
          connection.Open();
          errorMessage = string.Empty;
          return true;
        }
      }
      catch (Exception e) {
        errorMessage = e.Message;
        return false;
      }
    }

    /// <summary>
    /// Builds a plain SQL Server connection string by concatenation, adding Integrated
    /// Security=True for Windows authentication or User ID and Password otherwise. Example: server
    /// srv, database db and Windows authentication give Data Source=srv;Initial
    /// Catalog=db;Integrated Security=True;.
    /// </summary>
    internal static String GetConnectionString(String server, String database, Boolean isWindowsAuthentication, String userName = "", String password = "") {
      String connectionString = "Data Source=" + server + ";Initial Catalog=" + database + ";";
      if (!isWindowsAuthentication) {
        // This debug line is written before the password is appended, so it holds the data source,
        // catalog and user name only.
        Log.Debug("DBInstallationFacad.GetEntityConnectionString 연결 문자열 : " + connectionString + "User ID=" + userName + ";");

        connectionString = connectionString + "User ID=" + userName + ";Password=" + password + ";";
      }
      else {
        connectionString += @"Integrated Security=True;";
        Log.Debug("DBInstallationFacad.GetEntityConnectionString 연결 문자열 : " + connectionString);
      }

      return connectionString;
    }

    /// <summary>
    /// Works out when a schedule should next run from the requested date, the last run and a
    /// periodicity.
    /// </summary>
    internal static DateTime GetNextScheduleDate(DateTime date, DateTime? lastDate, PeriodicityEnum periodicity) {
      // With no previous run, or a requested date after the last run, the requested date is used
      // unchanged.
      if (lastDate == null || date > lastDate)
        return date;
      // Otherwise the result is the last run plus one period. Example: date 09:00, last run 10:00
      // and Every4Hours give 14:00. EveryMonth uses AddMonths, so a last run on Jan 31 moves to
      // the last day of February.
      DateTime last = lastDate.Value;
      switch (periodicity) {
        case PeriodicityEnum.EveryHour:   return last.AddHours(1);
        case PeriodicityEnum.Every4Hours: return last.AddHours(4);
        case PeriodicityEnum.Every8Hours: return last.AddHours(8);
        case PeriodicityEnum.Every12Hours:
          return last.AddHours(12);
        case PeriodicityEnum.EveryDay:   return last.AddDays(1);
        case PeriodicityEnum.EveryWeek:  return last.AddDays(7);
        case PeriodicityEnum.EveryMonth: return last.AddMonths(1);
        // A periodicity without a case yields DateTime.MaxValue, which no real date reaches, so
        // such a schedule is pushed out indefinitely.
        default:                         return DateTime.MaxValue;
      }
    }

    /// <summary>
    /// Each lookup like this opens a short-lived context, reads without tracking and returns null
    /// when no row matches; the entity is detached when the context is disposed on return.
    /// </summary>
    internal static Report GetReport(Int32 reportId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Report.AsNoTracking().FirstOrDefault(r => r.Id.Equals(reportId));
      }
    }

    internal static ReportSchedule GetReportSchedule(Int32 scheduleId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.ReportSchedule.AsNoTracking().FirstOrDefault(s => s.Id.Equals(scheduleId));
      }
    }

    /// <summary>
    /// Matches only when the schedule also belongs to reportId, so a schedule id from another
    /// report yields null.
    /// </summary>
    internal static ReportSchedule GetReportSchedule(Int32 reportId, Int32 scheduleId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.ReportSchedule.AsNoTracking().FirstOrDefault(s => s.Id.Equals(scheduleId) && reportId.Equals(s.ReportId));
      }
    }

    internal static Network GetNetwork(Int32 networkId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Network.AsNoTracking().FirstOrDefault(n => n.Id.Equals(networkId));
      }
    }

    /// <summary>
    /// Equals is translated to an SQL equality test, so case sensitivity of the name match follows
    /// the column collation.
    /// </summary>
    internal static Network GetNetwork(String name) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Network.AsNoTracking().FirstOrDefault(n => n.Name.Equals(name));
      }
    }

    internal static Process GetProcess(Int16 processId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Process.AsNoTracking().FirstOrDefault(p => p.Id.Equals(processId));
      }
    }

    /// <summary>
    /// FileName and FilePath must both match; if several rows match, the first one the database
    /// returns is used.
    /// </summary>
    internal static Report GetReport(String fileName, String filePath) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Report.AsNoTracking().FirstOrDefault(r => r.FileName.Equals(fileName) && r.FilePath.Equals(filePath));
      }
    }

    /// <summary>
    /// Builds the Entity Framework connection string: the SQL part comes from
    /// SqlConnectionStringBuilder, which quotes values as needed, and is wrapped with the provider
    /// name and the CSDL, SSDL and MSL metadata resources.
    /// </summary>
    internal static string EntityConnectionString {
      get {
        // Built once from the installation settings and cached in entityConnectionString; later
        // changes to those settings are not picked up by this property.
        if (String.IsNullOrEmpty(entityConnectionString)) {
          var sqlBuilder = new SqlConnectionStringBuilder
                  {
                      DataSource = DBInstallationFacad.InstanceName,
                      InitialCatalog = DBInstallationFacad.DatabaseName,
                      IntegratedSecurity = DBInstallationFacad.IsWindowsAuthentication
                  };

          // SQL credentials are set only for SQL authentication; with Windows authentication
          // IntegratedSecurity is already true from the initializer.
          if (!DBInstallationFacad.IsWindowsAuthentication) {
            sqlBuilder.UserID = DBInstallationFacad.UserName;
            sqlBuilder.Password = DBInstallationFacad.Password;
          }

          var sqlConnectionString = sqlBuilder.ToString();

          var builder = new EntityConnectionStringBuilder
                        {
                            Provider = "System.Data.SqlClient",
                            ProviderConnectionString = sqlConnectionString + ";multipleactiveresultsets=True;App=EntityFramework",
                            Metadata = @"res://*/JALNOTOServerMonitoring.DataModels.csdl|res://*/JALNOTOServerMonitoring.DataModels.ssdl|res://*/JALNOTOServerMonitoring.DataModels.msl"
                        };

          // Stored in the static field, so every later context in the process reuses this string.
          entityConnectionString = builder.ToString();
        }

        return entityConnectionString;
      }
    }

    /// <summary>
    /// Returns instance, database, user and password in that order; the last two are empty strings
    /// under Windows authentication.
    /// </summary>
    internal static string[] GetConnectionParameters() {
      return new[]
             {
                 DBInstallationFacad.InstanceName,
                 DBInstallationFacad.DatabaseName,
                 DBInstallationFacad.IsWindowsAuthentication ? string.Empty : DBInstallationFacad.UserName,
                 DBInstallationFacad.IsWindowsAuthentication ? string.Empty : DBInstallationFacad.Password
             };
    }

    internal static Server GetServer(Int16 serverId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Server.AsNoTracking().FirstOrDefault(s => s.Id.Equals(serverId));
      }
    }

    internal static Server GetServer(string name) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Server.AsNoTracking().FirstOrDefault(s => s.Name.Equals(name));
      }
    }

    internal static Int32 GetServerCount() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Server.AsNoTracking().Count();
      }
    }

    internal static Website GetWebsite(Int32 websiteId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Website.AsNoTracking().FirstOrDefault(w => w.Id.Equals(websiteId));
      }
    }

    /// <summary>
    /// Leaves out the website whose Url equals DBInstallationFacad.ExampleWebsiteUrl, so that entry
    /// does not count toward the total.
    /// </summary>
    internal static Int32 GetWebsiteCount() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Website.AsNoTracking().Count(w => w.Url != DBInstallationFacad.ExampleWebsiteUrl);
      }
    }

    internal static Website GetWebsite(string name) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Website.AsNoTracking().FirstOrDefault(w => w.Name.Equals(name));
      }
    }

    internal static AlertType GetAlertType(Int32 alertTypeId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertType.AsNoTracking().FirstOrDefault(t => t.Id.Equals(alertTypeId));
      }
    }

    internal static Alert GetAlert(Int32 alertId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Alert.AsNoTracking().FirstOrDefault(al => al.Id.Equals(alertId));
      }
    }

    /// <summary>
    /// Materialized with ToList before the context is disposed, so the sequence can be enumerated
    /// after the method returns.
    /// </summary>
    internal static IEnumerable<AlertServerAssignment> GetAlertServerAssignments(Int32 alertId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertServerAssignment.AsNoTracking().Where(s => s.AlertId.Equals(alertId)).ToList();
      }
    }

    /// <summary>
    /// Inner join of the server's assignment rows to Alert on AlertId; an alert appears once for
    /// each assignment row that links it to serverId.
    /// </summary>
    internal static List<Alert> GetServerAlerts(Int16 serverId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertServerAssignment.AsNoTracking().Join(context.Alert.AsNoTracking(), asa => asa.AlertId, a => a.Id, (asa, a) => new {asa, a}).Where(@t => @t.asa.ServerId == serverId).Select(@t => @t.a).ToList();
      }
    }

    /// <summary>
    /// Same join, also keeping only alerts whose nullable Type equals the enum value, so alerts
    /// with a null Type never match.
    /// </summary>
    internal static List<Alert> GetServerAlerts(Int16 serverId, AlertTypeEnum alertType) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertServerAssignment.AsNoTracking().Join(context.Alert.AsNoTracking(), asa => asa.AlertId, a => a.Id, (asa, a) => new {asa, a}).Where(@t => @t.asa.ServerId == serverId && (Int32?)alertType == @t.a.Type).Select(@t => @t.a).ToList();
      }
    }

    /// <summary>
    /// Website counterpart of the server join, linking through AlertWebsiteAssignment.
    /// </summary>
    internal static List<Alert> GetWebsiteAlerts(Int32 websiteId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertWebsiteAssignment.AsNoTracking().Join(context.Alert.AsNoTracking(), awa => awa.AlertId, a => a.Id, (awa, a) => new {awa, a}).Where(@t => @t.awa.WebsiteId == websiteId).Select(@t => @t.a).ToList();
      }
    }

    /// <summary>
    /// Adds the Type filter to the website join, with the same null handling as the server version.
    /// </summary>
    internal static List<Alert> GetWebsiteAlerts(Int32 websiteId, AlertTypeEnum alertType) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertWebsiteAssignment.AsNoTracking().Join(context.Alert.AsNoTracking(), awa => awa.AlertId, a => a.Id, (awa, a) => new {awa, a}).Where(@t => @t.awa.WebsiteId == websiteId && (Int32?)alertType == @t.a.Type).Select(@t => @t.a).ToList();
      }
    }

    internal static IEnumerable<AlertWebsiteAssignment> GetAlertWebsiteAssignments(Int32 alertId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertWebsiteAssignment.AsNoTracking().Where(w => w.AlertId.Equals(alertId)).ToList();
      }
    }

    internal static IEnumerable<Periodicity> GetPeriodicities() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.Periodicity.AsNoTracking().ToList();
      }
    }

    /// <summary>
    /// Returns the minutes since the latest response that was alive with HTTP 200, measured against
    /// DateTime.UtcNow.
    /// </summary>
    internal static double GetMinutesSinceLastAliveResponse(Int32 websiteId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        IQueryable<WebResponse> responses = context.WebResponse.AsNoTracking().Where(r => r.WebsiteId.Equals(websiteId) && r.IsAlive && r.HttpStatusCode == (Int32?)System.Net.HttpStatusCode.OK);
        // With no such response the reference time is UtcNow itself, giving about zero minutes
        // rather than a large value; with the last OK response 30 minutes ago the result is
        // roughly 30.0.
        DateTime dateTime = responses.Any() ? responses.Max(r => r.Date) : DateTime.UtcNow;
        TimeSpan timeSpan = (DateTime.UtcNow - dateTime);
        return timeSpan.TotalMinutes;
      }
    }

    /// <summary>
    /// Removes the report's PDF and DOCX files, then its schedules and the report row. The report
    /// is read first through GetReport in a separate context.
    /// </summary>
    internal static void DeleteReport(Int32 reportId) {
      Report report = GetReport(reportId);
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        // Both paths are InstallPath, FilePath and FileName joined by Constants.Slash, followed by
        // the PDF or DOCX extension.
        String filepath = DBInstallationFacad.InstallPath + Constants.Slash + report.FilePath + Constants.Slash + report.FileName + Constants.PdfExtension;
        String wordFilepath = DBInstallationFacad.InstallPath + Constants.Slash + report.FilePath + Constants.Slash + report.FileName + Constants.DocxExtension;
        // A file that cannot be deleted is only logged, and the database rows are still removed.
        if (File.Exists(filepath))
          try {
            File.Delete(filepath);
          }
          catch (Exception) {
            Log.Error(@"JALNOTOMonitoringService.DeleteReportDataOnReportCreated 오류 파일 이름 바꾸기. " + filepath);
          }

        if (File.Exists(wordFilepath))
          try {
            File.Delete(wordFilepath);
          }
          catch (Exception) {
            Log.Error(@"JALNOTOMonitoringService.DeleteReportDataOnReportCreated 오류 파일 이름 바꾸기. " + wordFilepath);
          }

        // Schedules go before the report because they reference it by ReportId; both batch deletes
        // run as SQL at once.
        context.ReportSchedule.Where(s => s.ReportId.Equals(reportId)).Delete();
        context.Report.Where(r => r.Id.Equals(reportId)).Delete();
        context.SaveChanges();
      }
    }

    /// <summary>
    /// Deletes a server together with its disk, network, performance, process usage, warning and
    /// alert assignment rows.
    /// </summary>
    internal static void DeleteServerData(Int16 serverId) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        context.Database.CommandTimeout = 2 * 60 * 1000;
        // The server is read through GetServer in its own context; only its Id is used afterwards.
        Server server = GetServer(serverId);
        Int32 count = 0;
        try {
          // Measurement rows are removed in batches of DeleteBatchSize (5000) rows per statement,
          // before the server row itself, because they reference it by ServerId.
          count = context.DiskUsage.Where(p => p.ServerId == server.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 디스크 사용량 데이터 삭제", ex);
          // Each step logs and rethrows, so a failure stops the sequence while rows removed by
          // earlier steps stay deleted.
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));
        try {
          count = context.NetWorkUsage.Where(p => p.ServerId == server.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 네트워크 사용 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));
        try {
          count = context.Performance.Where(p => p.ServerId == server.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 프로세스 성능 데이터 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));

        try {
          count = context.UseOfProcess.Where(p => p.ServerId == server.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 프로세스 사용 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));

        try {
          count = context.AlertWarning.Where(p => p.ServerId == server.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 서버 경고 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));

        try {
          // Assignment rows are deleted in one statement, without a batch size.
          count = context.AlertServerAssignment.Where(p => p.ServerId == server.Id).Delete();
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 서버 경고 작업 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));
        try {
          // A new Server holding only the key is attached in Deleted state, so SaveChanges issues
          // the DELETE without loading the row again.
          context.Entry(new Server {Id = server.Id}).State = EntityState.Deleted;
        }
        catch (Exception exception) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 실행 서버 엔터티 삭제: " + server?.Name, exception);
          throw exception;
        }

        context.SaveChanges();
      }
    }

    /// <summary>
    /// Deletes a website found by name, along with its responses, warnings, history and alert
    /// assignments.
    /// </summary>
    internal static void DeleteWebsiteData(String name) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        // The website is read through GetWebsite in a separate context, so the name must match a
        // stored row exactly as the database compares it.
        Website website = GetWebsite(name);
        Int32 count = 0;
        try {
          // Dependent rows go first and in batches of DeleteBatchSize (5000), then the assignments,
          // then the website row through a key-only stub at SaveChanges.
          count = context.WebResponse.Where(p => p.WebsiteId == website.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteWebSiteData 응답 웹 사이트 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteWebSiteData {0} ", count));

        try {
          count = context.WebsiteAlertWarning.Where(p => p.WebsiteId == website.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 서버 경고 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));

        try {
          count = context.WebsiteAlertHistory.Where(p => p.WebsiteId == website.Id).Delete(p => p.BatchSize = DeleteBatchSize);
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 웹 사이트 삭제", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));

        try {
          count = context.AlertWebsiteAssignment.Where(p => p.WebsiteId == website.Id).Delete();
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteWebSiteData 오류 웹 삭제 경고 가정", ex);
          throw ex;
        }

        Log.Debug(String.Format(@"DBInstallationFacad.DeleteServerData {0} ", count));
        try {
          // Same key-only stub as for servers: the website row is deleted by SaveChanges without
          // being loaded into this context.
          context.Entry(new Website {Id = website.Id}).State = EntityState.Deleted;
        }
        catch (Exception ex) {
          Log.Error(@"DBInstallationFacad.DeleteServerData 오류 웹 사이트 엔터티 삭제: " + name, ex);
          throw ex;
        }

        context.SaveChanges();
      }
    }

    /// <summary>
    /// Deletes the usage rows of every process marked IsBlacklisted; the Process rows themselves
    /// remain.
    /// </summary>
    internal static void DeleteBlacklistedProcessData() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        context.Database.CommandTimeout = 5 * 60 * 1000;
        try {
          // Process.Id is cast to Int16? to match the nullable UseOfProcess.ProcessId, and usage
          // rows with a null ProcessId never match the join.
          Int32 count = context.Process.Where(p => p.IsBlacklisted).Join(context.UseOfProcess, p => (Int16?)p.Id, useOfProcess => useOfProcess.ProcessId, (process, useOfProcess) => useOfProcess).Delete(p => p.BatchSize = DeleteBatchSize);
          Log.Info(String.Format(@"JALNOTOServerMonitoring.Common.Facades.DBInstallationFacad.DeleteDataOnProcessWasAddedInBlacklist 작업 항목 {0} ", count));
        }
        catch (Exception exception) {
          // Failures are only logged, so callers never see an exception from this delete.
          Log.Error(@"JALNOTOServerMonitoring.Common.Facades.DBInstallationFacad.DeleteDataOnProcessWasAddedInBlacklist 오류가 발생했습니다", exception);
        }

        context.SaveChanges();
      }
    }

    /// <summary>
    /// Attaches an alert definition to the given servers, reusing a stored alert that has the same
    /// settings instead of adding a duplicate.
    /// </summary>
    internal static void AddServerAlert(Alert alert, List<Int16> serverIds) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        // All alerts are loaded and compared in memory on Email (null counts as empty),
        // MinutesBeforeFiring, Threshold, ThresholdOrder and Type, and the first match is reused.
        Alert existingAlert = context.Alert.AsNoTracking().ToList().Where(existing => (existing.Email ?? string.Empty).Equals(alert.Email ?? string.Empty) && existing.MinutesBeforeFiring.Equals(alert.MinutesBeforeFiring) && existing.Threshold.Equals(alert.Threshold) && existing.ThresholdOrder.Equals(alert.ThresholdOrder) && existing.Type.Equals(alert.Type)).FirstOrDefault();
        if (existingAlert != null) {
          var assignments = new List<AlertServerAssignment>();
          foreach (var value in serverIds) {
            // One query per server id checks for an existing assignment, so a second call with the
            // same servers adds nothing.
            if (!context.AlertServerAssignment.AsNoTracking().Any(s => s.AlertId.Equals(existingAlert.Id) && s.ServerId.Equals(value))) {
              var assignment = new AlertServerAssignment
                               {
                                   AlertId = existingAlert.Id,
                                   ServerId = value
                               };
              assignments.Add(assignment);
            }
          }

          context.AlertServerAssignment.AddRange(assignments);
        }
        else {
          // A new alert always starts with email enabled, whatever the caller set.
          alert.IsEmailEnabled = true;
          context.Alert.Add(alert);
          // This save gives alert.Id its database value before the assignments use it, so the
          // alert is already stored even if the later save fails.
          context.SaveChanges();
          var assignments = new List<AlertServerAssignment>();
          foreach (var value in serverIds) {
            var assignment = new AlertServerAssignment
                             {
                                 AlertId = alert.Id,
                                 ServerId = value
                             };
            assignments.Add(assignment);
          }

          context.AlertServerAssignment.AddRange(assignments);
        }

        context.SaveChanges();
      }
    }

    /// <summary>
    /// Website counterpart of AddServerAlert with the same matching and reuse rules, except that
    /// the alerts here are loaded with tracking.
    /// </summary>
    internal static void AddWebsiteAlert(Alert alert, List<Int32> websiteIds) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        Alert existingAlert = context.Alert.ToList().Where(existing => (existing.Email ?? string.Empty).Equals(alert.Email ?? string.Empty) && existing.MinutesBeforeFiring.Equals(alert.MinutesBeforeFiring) && existing.Threshold.Equals(alert.Threshold) && existing.ThresholdOrder.Equals(alert.ThresholdOrder) && existing.Type.Equals(alert.Type)).FirstOrDefault();
        if (existingAlert != null) {
          var list = new List<AlertWebsiteAssignment>();
          foreach (Int32 value in websiteIds) {
            if (!context.AlertWebsiteAssignment.AsNoTracking().Any(w => w.AlertId.Equals(existingAlert.Id) && w.WebsiteId.Equals(value))) {
              AlertWebsiteAssignment assignment = new AlertWebsiteAssignment {AlertId = existingAlert.Id, WebsiteId = value};
              list.Add(assignment);
            }
          }

          context.AlertWebsiteAssignment.AddRange(list);
        }
        else {
          // A new alert is saved first for the same reason as in AddServerAlert: the assignments
          // need its generated Id.
          alert.IsEmailEnabled = true;
          context.Alert.Add(alert);
          context.SaveChanges();
          var list = new List<AlertWebsiteAssignment>();
          foreach (var value in websiteIds) {
            var assignment = new AlertWebsiteAssignment
                             {
                                 AlertId = alert.Id,
                                 WebsiteId = value
                             };
            list.Add(assignment);
          }

          context.AlertWebsiteAssignment.AddRange(list);
        }

        context.SaveChanges();
      }
    }

    /// <summary>
    /// Creates six default alert definitions for one server. Because AddServerAlert reuses matching
    /// definitions, servers share these alerts through assignment rows rather than getting copies,
    /// and a repeat call for the same server adds nothing.
    /// </summary>
    internal static void AddDefaultServerAlerts(Int16 serverId) {
      var alert = new Alert
                  {
                      MinutesBeforeFiring = 5,
                      Type = (Int32)AlertTypeEnum.Memory,
                      Threshold = 50.0,
                      ThresholdOrder = false,
                      IsEmailEnabled = true
                  };

      var alert1 = new Alert
                   {
                       MinutesBeforeFiring = 5,
                       Type = (Int32)AlertTypeEnum.Cpu,
                       Threshold = 50.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var alert2 = new Alert
                   {
                       MinutesBeforeFiring = 5,
                       Type = (Int32)AlertTypeEnum.Memory,
                       Threshold = 80.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var alert3 = new Alert
                   {
                       MinutesBeforeFiring = 5,
                       Type = (Int32)AlertTypeEnum.NetWorkUsageOut,
                       Threshold = 80.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var alert4 = new Alert
                   {
                       MinutesBeforeFiring = 1,
                       Type = (Int32)AlertTypeEnum.ServerDownTime,
                       Threshold = 90.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var alert5 = new Alert
                   {
                       MinutesBeforeFiring = 1,
                       Type = (Int32)AlertTypeEnum.WebsiteResponseTime,
                       Threshold = 10.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var list = new List<Int16>
                 {
                     serverId
                 };

      // Each call opens its own context and saves separately, so a failure partway leaves the
      // earlier alerts assigned.
      AddServerAlert(alert, list);
      AddServerAlert(alert1, list);
      AddServerAlert(alert2, list);
      AddServerAlert(alert3, list);
      AddServerAlert(alert4, list);
      AddServerAlert(alert5, list);
    }

    /// <summary>
    /// Attaches two default website alerts through AddWebsiteAlert, with the same reuse of matching
    /// definitions.
    /// </summary>
    internal static void AddDefaultWebsiteAlerts(Int32 websiteId) {
      var alert = new Alert
                  {
                      MinutesBeforeFiring = 1,
                      Type = (Int32)AlertTypeEnum.WebsiteDownTime,
                      Threshold = 10.0,
                      ThresholdOrder = false,
                      IsEmailEnabled = true
                  };

      var alert1 = new Alert
                   {
                       MinutesBeforeFiring = 5,
                       Type = (Int32)AlertTypeEnum.WebsiteResponseTime,
                       Threshold = 500.0,
                       ThresholdOrder = false,
                       IsEmailEnabled = true
                   };

      var list = new List<Int32>
                 {
                     websiteId
                 };

      AddWebsiteAlert(alert1, list);
      AddWebsiteAlert(alert, list);
    }

    /// <summary>
    /// Returns open alerts (AlertEnd null) that began recently. DiffMinutes becomes SQL Server
    /// DATEDIFF on minutes, which counts minute boundaries crossed, so an alert begun at 10:05:59
    /// and checked at 10:06:00 counts as 1 and is left out. A begin time later than now gives a
    /// negative count and is kept.
    /// </summary>
    internal static List<AlertHistory> GetStartedAlerts() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertHistory.AsNoTracking().Where(ah => ah.AlertEnd == null && DbFunctions.DiffMinutes(ah.AlertBegin, (DateTime?)DateTime.UtcNow) < 1).ToList();
      }
    }

    /// <summary>
    /// Applies the same one-minute boundary rule to AlertEnd, for alerts that have closed.
    /// </summary>
    internal static List<AlertHistory> GetEndedAlerts() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        return context.AlertHistory.AsNoTracking().Where(ah => ah.AlertEnd != null && DbFunctions.DiffMinutes(ah.AlertEnd, (DateTime?)DateTime.UtcNow) < 1).ToList();
      }
    }

    /// <summary>
    /// Returns the physical file name and type description from the first row of
    /// Constants.SQLDATAFILEQUERY, joined by a fixed phrase. A non-empty result is cached under a
    /// fixed key for one day; an empty result is not cached, so a failed read is tried again on the
    /// next call.
    /// </summary>
    internal static string ReadDBDataFile() {
      var key = "DBInstallationFacad.ReadDBDataFile";
      string dataFile = Cache.Get(key) as string;
      if (!string.IsNullOrEmpty(dataFile)) {
        return dataFile;
      }

      try {
        using (SqlConnection sqlConnection = new SqlConnection(DBInstallationFacad.ConnectionString)) {
          sqlConnection.Open();

          // Create the command and set its properties.
          using (SqlCommand cmd = sqlConnection.CreateCommand()) {
            cmd.CommandText = Constants.SQLDATAFILEQUERY;

            SqlDataReader reader = cmd.ExecuteReader();
            // No row, or any exception below, gives an empty string.
            if (!reader.Read()) {
              Log.Error(@"CommandHelper.ReadDBDataFile SQL을 쿼리하여 django_migrations 행을 선택합니다. 결과를 읽을 수 없습니다.");
              return String.Empty;
            }
            var name = reader[@"physical_name"].ToString();
            var fileType = reader[@"type_desc"].ToString();
            Log.Debug(@"CommandHelper.ReadDBDataFile 물리적 이름 " + name);
            Log.Debug(@"CommandHelper.ReadDBDataFile 유형 설명 " + fileType);
            var finalFileName = name + @" 는(은) " + fileType;
            // Cache.Add does not replace an entry already stored under the key; it is reached only
            // after the cache lookup found nothing.
            Cache.Add(key, finalFileName, DateTime.UtcNow.AddDays(1.0));
            return finalFileName;
          }
        }
      }
      catch (Exception e) {
        Log.Error(@"CommandHelper.ReadDBDataFile sql 데이터를 읽을 수 없습니다 ", e);
        return String.Empty;
      }
    }

    /// <summary>
    /// Returns the first column of the first row of Constants.SQL_VERSION as text. The fallbacks
    /// differ: a query with no row returns null, while a connection or query exception returns the
    /// preset placeholder string.
    /// </summary>
    internal static string ReadDBVersion() {
      string result = @"알 수 없는 버전";
      try {
        using (SqlConnection sqlConnection = new SqlConnection(DBInstallationFacad.ConnectionString)) {
          sqlConnection.Open();

          // Create the command and set its properties.
          using (SqlCommand cmd = sqlConnection.CreateCommand()) {
            cmd.CommandText = Constants.SQL_VERSION;

            using (SqlDataReader reader = cmd.ExecuteReader()) {
              if (!reader.Read()) {
                Log.Error(@"CommandHelper.ReadDBVersion는 SQL을 쿼리하여 django_migrations 행을 선택합니다. 결과를 읽을 수 없습니다.");
                return null;
              }
              result = reader[0].ToString();
            }
          }
        }
      }
      catch (Exception e) {
        Log.Error(@"CommandHelper.ReadDBVersion sql 데이터를 읽을 수 없습니다", e);
      }

      return result;
    }

    internal static decimal ReadDBActualSize() {
      try {
        using (SqlConnection sqlConnection = new SqlConnection(DBInstallationFacad.ConnectionString)) {
          sqlConnection.Open();

          using (SqlCommand command = new SqlCommand(Constants.GET_DATABASE_SIZE, sqlConnection)) {
            command.Parameters.AddWithValue(@"@DatabaseName", DBInstallationFacad.DatabaseName);

            object result = command.ExecuteScalar();
            if (result != null && result != DBNull.Value) {
              return Convert.ToDecimal(result);
            }

            else {
              return -1;
            }
          }
        }
      }
      catch (Exception e) {
        Log.Error(@"CommandHelper.ReadDBActualSize sql 데이터를 읽을 수 없습니다. ", e);
        return -1;
      }
    }

    /// <summary>
    /// Returns the scalar from Constants.GET_LOG_SIZE as a nullable decimal; null means no value or
    /// a failure, unlike ReadDBActualSize, which uses -1.
    /// </summary>
    internal static decimal? ReadDBLogSize() {
      try {
        using (SqlConnection sqlConnection = new SqlConnection(DBInstallationFacad.ConnectionString)) {

          sqlConnection.Open();

          using (SqlCommand command = new SqlCommand(Constants.GET_LOG_SIZE, sqlConnection)) {

            object result = command.ExecuteScalar();
            if (result == null || result == DBNull.Value) {
              Log.Error(@"CommandHelper.ReadDBVersion는 SQL을 쿼리하여 django_migrations 행을 선택합니다. 결과를 읽을 수 없습니다.");
              return null;
            }
            decimal size = Convert.ToDecimal(result);
            Log.Debug(@"CommandHelper.ReadDBLogSize Size " + size + @" MB");
            return size;
          }
        }
      }
      catch
        (Exception e) {
        Log.Error(@"CommandHelper.ReadDBLogSize SQL 데이터를 읽을 수 없습니다", e);
        return null;
      }
    }

    /// <summary>
    /// Removes measurement rows older than a retention period read from the registry. The value
    /// must look like N|Unit, where Unit is a CleaningDataPeriodEnum name; for example 3|Weeks
    /// gives a cutoff of UtcNow minus 21 days and deletes rows dated before it.
    /// </summary>
    public static void LaunchCleaningData() {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        String cleaningDataPeriodTime = RegistryHelper.GetKeyValue(RegistryHelper.BASEKEYCURRENT, RegistryHelper.MONITORINGENTRY, string.Empty).ToString();
        // Without the separator the cleanup is skipped. A non-numeric N or an unknown unit name
        // makes the parse calls below throw to the caller.
        if (!cleaningDataPeriodTime.Contains(@"|")) {
          return;
        }
        var cleaningDataPeriod = Int32.Parse(cleaningDataPeriodTime.Split('|')[0]);
        object objCleaningDataPeriodEnum = Enum.Parse(typeof(CleaningDataPeriodEnum), cleaningDataPeriodTime.Split('|')[1]);
        var dateTime = DateTime.MinValue;

        if (objCleaningDataPeriodEnum is CleaningDataPeriodEnum) {
          switch ((CleaningDataPeriodEnum)objCleaningDataPeriodEnum) {
            case CleaningDataPeriodEnum.Days:
              dateTime = DateTime.UtcNow.AddDays((cleaningDataPeriod * -1));
              break;
            case CleaningDataPeriodEnum.Weeks:
              dateTime = DateTime.UtcNow.AddDays((cleaningDataPeriod * -7));
              break;
            case CleaningDataPeriodEnum.Months:
              dateTime = DateTime.UtcNow.AddMonths((cleaningDataPeriod * -1));
              break;
            case CleaningDataPeriodEnum.Years:
              dateTime = DateTime.UtcNow.AddYears((cleaningDataPeriod * -1));
              break;
            // Enum.Parse also accepts digits, so an undefined numeric unit reaches this branch and
            // the method ends without deleting.
            default:
              return;
          }
        }
        else {
          return;
        }

        Log.Debug(@"CommandHelper.LaunchCleaningData 날짜 시간 " + dateTime);

        context.Database.CommandTimeout = 5 * 60 * 1000;

        // Each table is counted for the log and then deleted in one statement. The count is a
        // separate query, so the logged number can differ from the rows actually removed.
        var countProcessUsages = context.UseOfProcess.Where(p => p.Date < dateTime).AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 작업 항목 {0} 처리 사용량 삭제. ", countProcessUsages));
        context.UseOfProcess.Where(p => p.Date < dateTime).Delete();

        var countNetwork = context.NetWorkUsage.Where(p => p.Date < dateTime).AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData {0} 네트워크 사용량 엔터티를 삭제합니다 ", countNetwork));
        context.NetWorkUsage.Where(p => p.Date < dateTime).Delete();

        var countWebResponse = context.WebResponse.Where(p => p.Date < dateTime).AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 응답 시간 개수 {0} 웹 응답 엔터티를 삭제합니다", countWebResponse));
        context.WebResponse.Where(p => p.Date < dateTime).Delete();

        var countPerformance = context.Performance.Where(p => p.Date < dateTime).AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 작업 항목 {0} 성능 엔터티 삭제. ", countPerformance));
        context.Performance.Where(p => p.Date < dateTime).Delete();
      }
    }

    /// <summary>
    /// Deletes the oldest fraction, by Date, of four measurement tables. For example, 10,000 rows
    /// and ratio 0.25 remove the 2,500 earliest. Convert.ToInt32 rounds halves to even, so 5 rows
    /// at ratio 0.5 give Take(2). A ratio of 1 or more removes every row.
    /// </summary>
    public static void ClearTableData(Double ratio) {
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        context.Database.CommandTimeout = 5 * 60 * 1000;
        Int32 count = context.UseOfProcess.AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 작업 항목 {0} 처리 사용량 삭제. ", Convert.ToInt32(ratio * count)));
        // Deletes in batches of DeleteBatchSize, and each table is counted and trimmed on its own.
        context.UseOfProcess.OrderBy(p => p.Date).Take(Convert.ToInt32(ratio * count)).Delete(p => p.BatchSize = DeleteBatchSize);

        Int32 count1 = context.NetWorkUsage.AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData {0} 네트워크 사용량 엔터티를 삭제합니다 ", Convert.ToInt32(ratio * count1)));
        context.NetWorkUsage.OrderBy(p => p.Date).Take(Convert.ToInt32(ratio * count1)).Delete(p => p.BatchSize = DeleteBatchSize);

        Int32 count2 = context.WebResponse.AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 응답 시간 개수 {0} 웹 응답 엔터티를 삭제합니다", Convert.ToInt32(ratio * count2)));
        context.WebResponse.OrderBy(p => p.Date).Take(Convert.ToInt32(ratio * count2)).Delete(p => p.BatchSize = DeleteBatchSize);

        Int32 count3 = context.Performance.AsNoTracking().Count();
        Log.Debug(String.Format(@"CommandHelper.LaunchCleaningData 작업 항목 {0} 성능 엔터티 삭제. ", Convert.ToInt32(ratio * count3)));
        context.Performance.OrderBy(p => p.Date).Take(Convert.ToInt32(ratio * count3)).Delete(p => p.BatchSize = DeleteBatchSize);
      }
    }

    /// <summary>
    /// Empties the tables by running the ClearAllTables stored procedure. DoNotEnsureTransaction
    /// keeps Entity Framework from wrapping the call in its own transaction, so transaction
    /// handling is left to the procedure.
    /// </summary>
    public static void ClearAllTables() {
      Log.Debug(@"DBInstallationFacad.락 모든 테이블에서 데이터를 지우는 수업");
      using (ServerMonitoringEntities context = new ServerMonitoringEntities(EntityConnectionString)) {
        context.Database.CommandTimeout = 10 * 60 * 1000;
        context.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, @"EXEC [dbo].[ClearAllTables]");
      }
    }
  }
}
