-- Stored procedures of the stand-in SQL Server, in SQLite's SQL: each starts at a line
-- "-- PROCEDURE <name>" and runs with the parameters that its caller names (@BeginDate, …).
-- BeginDate and EndDate bound the rows by date (a null leaves that side open), Frequency is the
-- length of a time slice in minutes (60 when null), DateMode is a DateModeEnum value (Custom or
-- null: BeginDate to EndDate). A session is one SessionId of one user on one server; the sessions
-- of a server at one moment are those of its process sample at that date. Durations are text
-- "hh:mm:ss" (the stand-in's function DURATION(start, end)); dates are UTC.

-- PROCEDURE ClearAllTables
-- Empties the collected data and keeps the configuration.
DELETE FROM [Performance];
DELETE FROM [DiskUsage];
DELETE FROM [NetWorkUsage];
DELETE FROM [UseOfProcess];
DELETE FROM [WebResponse];
DELETE FROM [AlertWarning];
DELETE FROM [AlertHistory];
DELETE FROM [WebsiteAlertWarning];
DELETE FROM [WebsiteAlertHistory];

-- PROCEDURE PS_GetConcurrentSessionsNumberDaily
-- The most sessions open at once on each server, each day.
SELECT date(c.[Date]) AS [dt], max(c.[n]) AS [nbSessions], s.[Name] AS [ServerName]
FROM (SELECT [ServerId], [Date], count(DISTINCT [UserId] || '-' || ifnull([SessionId], '')) AS [n] FROM [UseOfProcess]
      WHERE (@BeginDate IS NULL OR [Date] >= @BeginDate) AND (@EndDate IS NULL OR [Date] <= @EndDate)
      GROUP BY [ServerId], [Date]) c
JOIN [Server] s ON s.[Id] = c.[ServerId]
GROUP BY date(c.[Date]), s.[Id]
ORDER BY [dt], [ServerName];

-- PROCEDURE PS_GetConcurrentSessionsNumberHourly
-- The most sessions open at once on each server, each hour.
SELECT strftime('%Y-%m-%d %H:00:00', c.[Date]) AS [dt], max(c.[n]) AS [nbSessions], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], s.[Name] AS [ServerName]
FROM (SELECT [ServerId], [Date], count(DISTINCT [UserId] || '-' || ifnull([SessionId], '')) AS [n] FROM [UseOfProcess]
      WHERE (@BeginDate IS NULL OR [Date] >= @BeginDate) AND (@EndDate IS NULL OR [Date] <= @EndDate)
      GROUP BY [ServerId], [Date]) c
JOIN [Server] s ON s.[Id] = c.[ServerId]
GROUP BY strftime('%Y-%m-%d %H', c.[Date]), s.[Id]
ORDER BY [dt], [ServerName];

-- PROCEDURE PS_GetConcurrentSessionsNumber
-- The most sessions open at once on each server, each time slice.
WITH p AS (SELECT coalesce(@Frequency, 60) * 60 AS [f])
SELECT datetime(CAST(strftime('%s', c.[Date]) AS INTEGER) / p.[f] * p.[f], 'unixepoch') AS [TimeSlice],
       ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], s.[Name] AS [ServerName], max(c.[n]) AS [nbSessions]
FROM (SELECT [ServerId], [Date], count(DISTINCT [UserId] || '-' || ifnull([SessionId], '')) AS [n] FROM [UseOfProcess]
      WHERE (@BeginDate IS NULL OR [Date] >= @BeginDate) AND (@EndDate IS NULL OR [Date] <= @EndDate)
      GROUP BY [ServerId], [Date]) c
JOIN [Server] s ON s.[Id] = c.[ServerId], p
GROUP BY [TimeSlice], s.[Id]
ORDER BY [TimeSlice], [ServerName];

-- PROCEDURE PS_GetConnectedUsers
-- The sessions of the last 24 hours; a session in its server's latest sample is active and has
-- no end yet.
WITH latest AS (SELECT [ServerId], max([Date]) AS [Date] FROM [UseOfProcess] GROUP BY [ServerId]),
sessions AS (
  SELECT u.[ServerId], u.[UserId], u.[SessionId], min(u.[Date]) AS [SessionStart], max(u.[Date]) AS [LastSeen], max(u.[Date] = l.[Date]) AS [IsActive]
  FROM [UseOfProcess] u JOIN latest l ON l.[ServerId] = u.[ServerId]
  WHERE u.[Date] >= datetime('now', '-1 day')
  GROUP BY u.[ServerId], u.[UserId], u.[SessionId])
SELECT s.[Name] AS [ServerName], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], us.[Name] AS [UserName], x.[IsActive],
       x.[SessionStart], CASE WHEN x.[IsActive] = 1 THEN NULL ELSE x.[LastSeen] END AS [SessionEnd],
       CAST(round((julianday(x.[LastSeen]) - julianday(x.[SessionStart])) * 1440) AS INTEGER) AS [SessionDurationInMinutes], s.[Id] AS [ServerId]
FROM sessions x
JOIN [Server] s ON s.[Id] = x.[ServerId]
LEFT JOIN [SrvUser] us ON us.[Id] = x.[UserId]
ORDER BY [ServerName], [UserName], [SessionStart];

-- PROCEDURE PS_GetPerformancesByServer
SELECT p.[Date], s.[Name] AS [ServerName], p.[CpuUsed], p.[MemoryUsed], p.[DiskReadUsage], p.[DiskWriteUsage], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName]
FROM [Performance] p JOIN [Server] s ON s.[Id] = p.[ServerId]
WHERE (@BeginDate IS NULL OR p.[Date] >= @BeginDate) AND (@EndDate IS NULL OR p.[Date] <= @EndDate)
ORDER BY p.[Date], [ServerName];

-- PROCEDURE PS_GetUserActivity
-- Each user's first and last sample on each server.
SELECT us.[Name] AS [UserName], s.[Name] AS [ServerName], min(u.[Date]) AS [FirstSeen], max(u.[Date]) AS [LastSeen]
FROM [UseOfProcess] u JOIN [Server] s ON s.[Id] = u.[ServerId] JOIN [SrvUser] us ON us.[Id] = u.[UserId]
WHERE (@BeginDate IS NULL OR u.[Date] >= @BeginDate) AND (@EndDate IS NULL OR u.[Date] <= @EndDate)
GROUP BY u.[ServerId], u.[UserId];

-- PROCEDURE PS_GetNetworkUsage
-- Average bytes per second of each network of each server, each time slice.
WITH p AS (SELECT coalesce(@Frequency, 60) * 60 AS [f])
SELECT datetime(CAST(strftime('%s', n.[Date]) AS INTEGER) / p.[f] * p.[f], 'unixepoch') AS [TimeSlice], nw.[Name] AS [NetworkName], s.[Name] AS [ServerName],
       avg(n.[BytesIn]) AS [ReceivedBytes], avg(n.[BytesOut]) AS [SentBytes], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName]
FROM [NetWorkUsage] n JOIN [Server] s ON s.[Id] = n.[ServerId] JOIN [Network] nw ON nw.[Id] = n.[NetworkId], p
WHERE (@BeginDate IS NULL OR n.[Date] >= @BeginDate) AND (@EndDate IS NULL OR n.[Date] <= @EndDate)
GROUP BY [TimeSlice], n.[ServerId], n.[NetworkId]
ORDER BY [TimeSlice], [ServerName], [NetworkName];

-- PROCEDURE PS_GetWebsitesAvailability
SELECT w.[Name] AS [WebsiteName], w.[Url], r.[IsAlive], r.[Date]
FROM [WebResponse] r JOIN [Website] w ON w.[Id] = r.[WebsiteId]
WHERE (@BeginDate IS NULL OR r.[Date] >= @BeginDate) AND (@EndDate IS NULL OR r.[Date] <= @EndDate)
ORDER BY [WebsiteName], r.[Date];

-- PROCEDURE PS_GetWebsitesAvailabilityHourly
-- IsAlive is the share (0 to 1) of the hour's checks that found the website alive.
SELECT strftime('%Y-%m-%d %H:00:00', r.[Date]) AS [Date], w.[Name] AS [WebsiteName], w.[Url], avg(r.[IsAlive]) AS [IsAlive]
FROM [WebResponse] r JOIN [Website] w ON w.[Id] = r.[WebsiteId]
WHERE (@BeginDate IS NULL OR r.[Date] >= @BeginDate) AND (@EndDate IS NULL OR r.[Date] <= @EndDate)
GROUP BY strftime('%Y-%m-%d %H', r.[Date]), w.[Id]
ORDER BY [Date], [WebsiteName];

-- PROCEDURE PS_GetWebsitesResponsecodes
SELECT date(r.[Date]) AS [Date], w.[Name] AS [WebsiteName], r.[HttpStatusCode] AS [ResponseCode], count(*) AS [NbResponses],
       c.[ResponseLib], c.[ResponseEngDesc] AS [ResponseDesc]
FROM [WebResponse] r JOIN [Website] w ON w.[Id] = r.[WebsiteId] LEFT JOIN [HttpResponseCodes] c ON c.[ResponseCode] = r.[HttpStatusCode]
WHERE r.[HttpStatusCode] IS NOT NULL AND (@BeginDate IS NULL OR r.[Date] >= @BeginDate) AND (@EndDate IS NULL OR r.[Date] <= @EndDate)
GROUP BY date(r.[Date]), w.[Id], r.[HttpStatusCode]
ORDER BY [Date], [WebsiteName], [ResponseCode];

-- PROCEDURE PS_GetWebsiteStatistics
-- Uptime and DownTime in percent of the checks; an outage is a run of checks that found the
-- website down, lasting until the next check (TotalOutagesDuration in minutes).
WITH period AS (
  SELECT CASE @DateMode WHEN 1 THEN datetime('now', '-1 hour') WHEN 2 THEN datetime('now', '-4 hours') WHEN 3 THEN datetime('now', '-8 hours')
                        WHEN 4 THEN date('now') WHEN 5 THEN date('now', '-1 day') WHEN 6 THEN datetime('now', '-7 days')
                        WHEN 7 THEN datetime('now', '-30 days') WHEN 8 THEN datetime('now', '-90 days') WHEN 9 THEN datetime('now', '-180 days')
                        ELSE @BeginDate END AS [b],
         CASE WHEN @DateMode = 5 THEN date('now') WHEN @DateMode BETWEEN 1 AND 9 THEN datetime('now', '+1 minute') ELSE @EndDate END AS [e]),
r AS (
  SELECT x.[Date], x.[IsAlive], x.[ResponseTime], x.[HttpStatusCode],
         lag(x.[IsAlive]) OVER (ORDER BY x.[Date]) AS [WasAlive], lead(x.[Date]) OVER (ORDER BY x.[Date]) AS [NextDate]
  FROM [WebResponse] x JOIN [Website] w ON w.[Id] = x.[WebsiteId], period
  WHERE w.[Name] = @WebsiteName AND (period.[b] IS NULL OR x.[Date] >= period.[b]) AND (period.[e] IS NULL OR x.[Date] <= period.[e]))
SELECT coalesce(round(100.0 * sum([IsAlive]) / count(*), 2), 0) AS [Uptime],
       coalesce(round(100.0 * sum(1 - [IsAlive]) / count(*), 2), 0) AS [DownTime],
       coalesce(sum([IsAlive] = 0 AND coalesce([WasAlive], 1) = 1), 0) AS [NumberOfOutages],
       coalesce(round(sum(CASE WHEN [IsAlive] = 0 THEN (julianday(coalesce([NextDate], [Date])) - julianday([Date])) * 1440 ELSE 0 END), 2), 0) AS [TotalOutagesDuration],
       coalesce((SELECT [ResponseTime] FROM r ORDER BY [Date] DESC LIMIT 1), 0) AS [LatestResponseTime],
       coalesce(CAST(round(avg([ResponseTime])) AS INTEGER), 0) AS [AverageResponseTime],
       coalesce(min([ResponseTime]), 0) AS [MinimumResponseTime], coalesce(max([ResponseTime]), 0) AS [MaximumResponseTime],
       count(*) AS [NbResponses], coalesce(sum([HttpStatusCode] = 200), 0) AS [HttpOkResponses]
FROM r;

-- PROCEDURE PS_WebsitesAvailabilityHeatmap
-- Availability in percent of each website, each day of the last 30 days.
SELECT w.[Name] AS [WebsiteName], w.[Url], round(100.0 * avg(r.[IsAlive]), 2) AS [Availability], date(r.[Date]) AS [Date]
FROM [WebResponse] r JOIN [Website] w ON w.[Id] = r.[WebsiteId]
WHERE r.[Date] >= date('now', '-29 days')
GROUP BY w.[Id], date(r.[Date])
ORDER BY [WebsiteName], [Date];

-- PROCEDURE PS_GetWebsitePerformances
-- Response times in milliseconds of each website, each day of the period.
WITH period AS (
  SELECT CASE @DateMode WHEN 1 THEN datetime('now', '-1 hour') WHEN 2 THEN datetime('now', '-4 hours') WHEN 3 THEN datetime('now', '-8 hours')
                        WHEN 4 THEN date('now') WHEN 5 THEN date('now', '-1 day') WHEN 6 THEN datetime('now', '-7 days')
                        WHEN 7 THEN datetime('now', '-30 days') WHEN 8 THEN datetime('now', '-90 days') WHEN 9 THEN datetime('now', '-180 days')
                        ELSE @BeginDate END AS [b],
         CASE WHEN @DateMode = 5 THEN date('now') WHEN @DateMode BETWEEN 1 AND 9 THEN datetime('now', '+1 minute') ELSE @EndDate END AS [e])
SELECT date(r.[Date]) AS [Date], w.[Name] AS [WebsiteName], max(r.[ResponseTime]) AS [MaximumResponseTime], min(r.[ResponseTime]) AS [MinimumResponseTime],
       CAST(round(avg(r.[ResponseTime])) AS INTEGER) AS [AverageResponseTime]
FROM [WebResponse] r JOIN [Website] w ON w.[Id] = r.[WebsiteId], period
WHERE (period.[b] IS NULL OR r.[Date] >= period.[b]) AND (period.[e] IS NULL OR r.[Date] <= period.[e])
GROUP BY date(r.[Date]), w.[Id]
ORDER BY [Date], [WebsiteName];

-- PROCEDURE PS_GetProcessUsageRealTime
-- The processes of the latest sample of the server (of every server when ServerId is null).
SELECT u.[CpuUsage], u.[MemoryUsage], us.[Name] AS [Username], p.[Name] AS [ProcessName], s.[Name] AS [ServerName],
       u.[BytesOutPerSecond] AS [SentBytesPerSecond], u.[BytesInPerSecond] AS [ReceivedBytesPerSecond], u.[ServerId]
FROM [UseOfProcess] u
JOIN [Server] s ON s.[Id] = u.[ServerId]
LEFT JOIN [SrvUser] us ON us.[Id] = u.[UserId]
LEFT JOIN [Process] p ON p.[Id] = u.[ProcessId]
WHERE (@ServerId IS NULL OR u.[ServerId] = @ServerId)
  AND u.[Date] = (SELECT max(l.[Date]) FROM [UseOfProcess] l WHERE l.[ServerId] = u.[ServerId])
ORDER BY [ServerName], u.[CpuUsage] DESC;

-- PROCEDURE PS_GetUserPresence
-- Each session with its state, from its first to its last sample.
SELECT ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], s.[Name] AS [ServerName], us.[Name] AS [Username], st.[StateName] AS [State],
       min(u.[Date]) AS [SessionStart], max(u.[Date]) AS [SessionEnd],
       DURATION(min(u.[Date]), max(u.[Date])) AS [SessionDuration]
FROM [UseOfProcess] u
JOIN [Server] s ON s.[Id] = u.[ServerId]
JOIN [SrvUser] us ON us.[Id] = u.[UserId]
LEFT JOIN [SessionState] st ON st.[Id] = u.[SessionStateId]
WHERE (@BeginDate IS NULL OR u.[Date] >= @BeginDate) AND (@EndDate IS NULL OR u.[Date] <= @EndDate)
GROUP BY u.[ServerId], u.[UserId], u.[SessionId], u.[SessionStateId]
ORDER BY [ServerName], [Username], [SessionStart];

-- PROCEDURE PS_GetUserAttendance
-- Each user's time on each server each day, from the day's first to its last sample.
SELECT s.[Name] AS [ServerName], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], us.[Name] AS [Username], date(u.[Date]) AS [Date],
       DURATION(min(u.[Date]), max(u.[Date])) AS [SessionDuration]
FROM [UseOfProcess] u
JOIN [Server] s ON s.[Id] = u.[ServerId]
JOIN [SrvUser] us ON us.[Id] = u.[UserId]
WHERE (@BeginDate IS NULL OR u.[Date] >= @BeginDate) AND (@EndDate IS NULL OR u.[Date] <= @EndDate)
GROUP BY u.[ServerId], u.[UserId], date(u.[Date])
ORDER BY [Date], [ServerName], [Username];

-- PROCEDURE PS_GetDetailedRamCpuAnalysis
-- CPU, RAM and IO of each process of each user on each server, each time slice.
WITH p AS (SELECT coalesce(@Frequency, 60) * 60 AS [f])
SELECT datetime(CAST(strftime('%s', u.[Date]) AS INTEGER) / p.[f] * p.[f], 'unixepoch') AS [TimeSlice], us.[Name] AS [Username], pr.[Name] AS [ProcessName],
       s.[Name] AS [ServerName], s.[Id] AS [ServerId], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName],
       max(u.[CpuUsage]) AS [MaxCpu], avg(u.[CpuUsage]) AS [AvgCpu], max(u.[MemoryUsage]) AS [MaxRam], avg(u.[MemoryUsage]) AS [AvgRam],
       max(u.[BytesOutPerSecond]) AS [MaxBytesSent], avg(u.[BytesOutPerSecond]) AS [AvgBytesSent],
       max(u.[BytesInPerSecond]) AS [MaxBytesReceived], avg(u.[BytesInPerSecond]) AS [AvgBytesReceived]
FROM [UseOfProcess] u
JOIN [Server] s ON s.[Id] = u.[ServerId]
LEFT JOIN [SrvUser] us ON us.[Id] = u.[UserId]
LEFT JOIN [Process] pr ON pr.[Id] = u.[ProcessId], p
WHERE (@BeginDate IS NULL OR u.[Date] >= @BeginDate) AND (@EndDate IS NULL OR u.[Date] <= @EndDate)
GROUP BY [TimeSlice], u.[ServerId], u.[UserId], u.[ProcessId]
ORDER BY [TimeSlice], [ServerName], [Username], [ProcessName];

-- PROCEDURE PS_GetApplicationUsage
-- How often and how long each process ran for each user on each server: NbOccurrences samples,
-- UsageMinutes from its first to its last sample, UsageFormatted the same as "hh:mm:ss".
SELECT pr.[Name] AS [Process], s.[Name] AS [ServerName], ifnull(s.[Alias], s.[Name]) AS [ServerDisplayName], us.[Name] AS [UserName],
       count(*) AS [NbOccurrences], round((julianday(max(u.[Date])) - julianday(min(u.[Date]))) * 1440, 2) AS [UsageMinutes],
       DURATION(min(u.[Date]), max(u.[Date])) AS [UsageFormatted]
FROM [UseOfProcess] u
JOIN [Server] s ON s.[Id] = u.[ServerId]
JOIN [Process] pr ON pr.[Id] = u.[ProcessId]
LEFT JOIN [SrvUser] us ON us.[Id] = u.[UserId]
WHERE (@BeginDate IS NULL OR u.[Date] >= @BeginDate) AND (@EndDate IS NULL OR u.[Date] <= @EndDate)
GROUP BY u.[ProcessId], u.[ServerId], u.[UserId]
ORDER BY [Process], [ServerName], [UserName];
