-- Schema of the stand-in SQL Server's SQLite database: the tables of the entity model, the views
-- that the model reads as GetAlerts, GetWebsiteAlerts, GetReportSchedules and GetConnectedUsers,
-- and the rows of the lookup tables. Run once, when the database file is created.
CREATE TABLE [Alert] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Type] int,
  [Threshold] float NOT NULL,
  [ThresholdOrder] bit NOT NULL,
  [MinutesBeforeFiring] int,
  [Email] nvarchar,
  [IsEmailEnabled] bit NOT NULL,
  [IsTeamsEnabled] bit NOT NULL,
  [IsWindowsAlertEnabled] bit NOT NULL,
  [IsSmsEnabled] bit NOT NULL
);
CREATE TABLE [AlertHistory] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [AlertId] int,
  [AlertName] nvarchar,
  [ServerId] smallint,
  [ServerName] nvarchar,
  [AlertBegin] datetime2 NOT NULL,
  [AlertEnd] datetime2,
  [AlertTypeId] int
);
CREATE TABLE [AlertServerAssignment] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [AlertId] int NOT NULL,
  [ServerId] smallint NOT NULL
);
CREATE TABLE [AlertType] (
  [Id] INTEGER PRIMARY KEY,
  [Name] nvarchar,
  [Unit] nvarchar
);
CREATE TABLE [AlertWarning] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ServerId] smallint NOT NULL,
  [AlertId] int NOT NULL,
  [FirstWarningDate] datetime2,
  [FiringDate] datetime2
);
CREATE TABLE [AlertWebsiteAssignment] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [AlertId] int NOT NULL,
  [WebsiteId] int NOT NULL
);
CREATE TABLE [DateMode] (
  [Id] INTEGER PRIMARY KEY,
  [Name] nvarchar
);
CREATE TABLE [DiskUsage] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ServerId] smallint NOT NULL,
  [Date] datetime2 NOT NULL,
  [DiskName] nvarchar,
  [Usage] tinyint NOT NULL
);
CREATE TABLE [Network] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar
);
CREATE TABLE [NetWorkUsage] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ServerId] smallint NOT NULL,
  [NetworkId] int NOT NULL,
  [BytesIn] real NOT NULL,
  [BytesOut] real NOT NULL,
  [Date] datetime2
);
CREATE TABLE [Parameter] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar,
  [Value] nvarchar
);
CREATE TABLE [Performance] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ServerId] smallint NOT NULL,
  [CpuUsed] decimal(18,4),
  [MemoryUsed] decimal(18,4),
  [Date] datetime2,
  [DiskReadUsage] decimal(18,4),
  [DiskWriteUsage] decimal(18,4)
);
CREATE TABLE [Periodicity] (
  [Id] INTEGER PRIMARY KEY,
  [Name] nvarchar
);
CREATE TABLE [Process] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar,
  [DisplayName] nvarchar,
  [IsBlacklisted] bit NOT NULL
);
CREATE TABLE [Report] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar,
  [FileName] nvarchar,
  [FilePath] nvarchar,
  [CategoryName] nvarchar
);
CREATE TABLE [ReportSchedule] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ReportId] int NOT NULL,
  [FirstSend] datetime2 NOT NULL,
  [PeriodicityId] int NOT NULL,
  [ReceiverEmails] nvarchar,
  [LastFiringDate] datetime2,
  [ServersWebsitesIds] nvarchar,
  [DateModeId] int,
  [MediaType] nvarchar,
  [IsEnabled] tinyint NOT NULL,
  [TimeFrequencyId] int NOT NULL
);
CREATE TABLE [Server] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar,
  [Alias] nvarchar,
  [Uri] nvarchar,
  [UniqueId] nvarchar,
  [Certificate] varbinary,
  [LastRequest] datetime2,
  [RdpPort] int NOT NULL,
  [RdpHostname] nvarchar,
  [OperatingSystemId] int
);
CREATE TABLE [SessionState] (
  [Id] INTEGER PRIMARY KEY,
  [StateName] nvarchar
);
CREATE TABLE [SrvUser] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Name] nvarchar
);
CREATE TABLE [UseOfProcess] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UserId] smallint,
  [ProcessId] smallint,
  [ServerId] smallint NOT NULL,
  [Date] datetime2 NOT NULL,
  [SessionId] int,
  [SessionStateId] tinyint,
  [CpuUsage] real,
  [MemoryUsage] real,
  [BytesInPerSecond] real,
  [BytesOutPerSecond] real
);
CREATE TABLE [WebResponse] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [WebsiteId] int NOT NULL,
  [Date] datetime2 NOT NULL,
  [ResponseTime] int NOT NULL,
  [HttpStatusCode] smallint,
  [WebExceptionStatus] tinyint,
  [IsAlive] bit NOT NULL
);
CREATE TABLE [Website] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Url] nvarchar,
  [Name] nvarchar,
  [LastRequest] datetime2,
  [Certificate] nvarchar,
  [CertificatePassword] nvarchar
);
CREATE TABLE [WebsiteAlertHistory] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [AlertId] int,
  [AlertName] nvarchar,
  [WebsiteId] int NOT NULL,
  [WebsiteName] nvarchar,
  [AlertBegin] datetime2 NOT NULL,
  [AlertEnd] datetime2,
  [AlertTypeId] int
);
CREATE TABLE [WebsiteAlertWarning] (
  [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
  [WebsiteId] int NOT NULL,
  [AlertId] int NOT NULL,
  [FirstWarningDate] datetime2,
  [FiringDate] datetime2
);
CREATE TABLE [HttpResponseCodes] (
  [ResponseCode] INTEGER PRIMARY KEY,
  [ResponseLib] nvarchar,
  [ResponseEngDesc] nvarchar
);
CREATE TABLE [OperatingSystem] (
  [Id] INTEGER PRIMARY KEY,
  [Label] nvarchar
);

CREATE VIEW [GetAlerts] AS
SELECT a.[Id], a.[Type] AS [AlertTypeId], a.[ThresholdOrder], a.[Threshold], t.[Unit], a.[MinutesBeforeFiring],
       t.[Name] AS [Alert], a.[Email], group_concat(s.[Name], ', ') AS [Server_Names],
       a.[IsEmailEnabled], a.[IsTeamsEnabled], a.[IsWindowsAlertEnabled], a.[IsSmsEnabled]
FROM [Alert] a
JOIN [AlertServerAssignment] sa ON sa.[AlertId] = a.[Id]
JOIN [Server] s ON s.[Id] = sa.[ServerId]
LEFT JOIN [AlertType] t ON t.[Id] = a.[Type]
GROUP BY a.[Id];

CREATE VIEW [GetWebsiteAlerts] AS
SELECT a.[Id], a.[Type] AS [AlertTypeId], a.[ThresholdOrder], a.[Threshold], t.[Unit], a.[MinutesBeforeFiring],
       t.[Name] AS [Alert], a.[Email], group_concat(w.[Name], ', ') AS [Website_Names],
       a.[IsEmailEnabled], a.[IsTeamsEnabled], a.[IsWindowsAlertEnabled], a.[IsSmsEnabled]
FROM [Alert] a
JOIN [AlertWebsiteAssignment] wa ON wa.[AlertId] = a.[Id]
JOIN [Website] w ON w.[Id] = wa.[WebsiteId]
LEFT JOIN [AlertType] t ON t.[Id] = a.[Type]
GROUP BY a.[Id];

CREATE VIEW [GetReportSchedules] AS
SELECT rs.[Id], rs.[ReportId], rs.[FirstSend], p.[Name] AS [Periodicity], rs.[ReceiverEmails], rs.[LastFiringDate],
       d.[Name] AS [DateMode], rs.[MediaType], rs.[IsEnabled]
FROM [ReportSchedule] rs
LEFT JOIN [Periodicity] p ON p.[Id] = rs.[PeriodicityId]
LEFT JOIN [DateMode] d ON d.[Id] = rs.[DateModeId];

-- Users of each server in its latest process sample.
CREATE VIEW [GetConnectedUsers] AS
SELECT s.[Id] AS [ServerId], s.[Name] AS [ServerName],
       (SELECT count(DISTINCT u.[UserId]) FROM [UseOfProcess] u
        WHERE u.[ServerId] = s.[Id] AND u.[Date] = (SELECT max([Date]) FROM [UseOfProcess] WHERE [ServerId] = s.[Id])) AS [NbUsers]
FROM [Server] s;

INSERT INTO [AlertType] ([Id], [Name], [Unit]) VALUES
  (1, 'CPU usage', '%'), (2, 'Memory usage', '%'), (3, 'Disk read usage', '%'), (4, 'Disk write usage', '%'),
  (5, 'Network usage out', 'bytes/s'), (6, 'Network usage in', 'bytes/s'), (7, 'Disk used space', '%'),
  (8, 'Active users', NULL), (9, 'Server down time', 'ms'), (10, 'Website response time', 'ms'), (11, 'Website down time', 'min');
INSERT INTO [DateMode] ([Id], [Name]) VALUES
  (1, 'LastHour'), (2, 'Last4Hours'), (3, 'Last8Hours'), (4, 'Today'), (5, 'Yesterday'),
  (6, 'Last7Days'), (7, 'Last30Days'), (8, 'Last90Days'), (9, 'Last180Days'), (10, 'Custom');
INSERT INTO [Periodicity] ([Id], [Name]) VALUES
  (1, 'EveryHour'), (2, 'Every4Hours'), (3, 'Every8Hours'), (4, 'Every12Hours'), (5, 'EveryDay'),
  (6, 'EveryWeek'), (7, 'EveryMonth'), (8, 'Every15Minutes');
INSERT INTO [SessionState] ([Id], [StateName]) VALUES
  (0, 'Active'), (1, 'Connected'), (2, 'ConnectQuery'), (3, 'Shadowing'), (4, 'Disconnected'),
  (5, 'Idle'), (6, 'Listening'), (7, 'Resetting'), (8, 'Down'), (9, 'Initializing');
INSERT INTO [HttpResponseCodes] ([ResponseCode], [ResponseLib], [ResponseEngDesc]) VALUES
  (200, 'OK', 'The request succeeded.'), (301, 'Moved Permanently', 'The resource has moved for good.'),
  (302, 'Found', 'The resource is found at another address for now.'), (400, 'Bad Request', 'The server cannot read the request.'),
  (401, 'Unauthorized', 'The request needs authentication.'), (403, 'Forbidden', 'The client may not see the resource.'),
  (404, 'Not Found', 'The server cannot find the resource.'), (500, 'Internal Server Error', 'The server met an error.'),
  (502, 'Bad Gateway', 'A gateway got an invalid answer.'), (503, 'Service Unavailable', 'The server cannot serve the request now.'),
  (504, 'Gateway Timeout', 'A gateway got no answer in time.');
INSERT INTO [OperatingSystem] ([Id], [Label]) VALUES (1, 'Windows'), (2, 'Linux'), (3, 'OSX');
