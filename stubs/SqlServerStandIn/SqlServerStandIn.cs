// Stand-in SQL Server. SQL Server cannot run here, so the database code runs on SQLite instead:
// registered for EF6 under the invariant name System.Data.SqlClient, it keeps EF's own SQL Server
// generator and manifest, rewrites each generated command where T-SQL and SQLite differ, and runs
// it on the SQLite file that the connection string's Data Source names. A missing file is created
// from Schema.sql; stored procedures run their SQL from Procedures.sql.

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ServerMonitoring.Stubs.SqlServerStandIn
{
    /// <summary>Set with DbConfiguration.SetConfiguration before the first database use.</summary>
    public class SqlServerStandInConfiguration : DbConfiguration
    {
        public const string InvariantName = "System.Data.SqlClient";

        public SqlServerStandInConfiguration()
        {
            SetProviderFactory(InvariantName, StandInProviderFactory.Instance);
            SetProviderServices(InvariantName, StandInProviderServices.Instance);
        }
    }

    public sealed class StandInProviderFactory : DbProviderFactory
    {
        public static readonly StandInProviderFactory Instance = new StandInProviderFactory();

        public override DbConnection CreateConnection() => new StandInConnection();

        public override DbCommand CreateCommand() => new StandInCommand();

        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    internal sealed class StandInProviderServices : DbProviderServices
    {
        internal static readonly StandInProviderServices Instance = new StandInProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return new StandInCommandDefinition(SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand());
        }

        protected override string GetDbProviderManifestToken(DbConnection connection) => "2012";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => SqlProviderServices.Instance.GetProviderManifest(manifestToken);
    }

    /// <summary>
    /// Copies the SQL Server command's text, type and parameters; EF fills the parameter values by
    /// name after it creates the command, so the names stay exactly as given.
    /// </summary>
    internal sealed class StandInCommandDefinition : DbCommandDefinition
    {
        private readonly DbCommand prototype;

        internal StandInCommandDefinition(DbCommand prototype)
        {
            this.prototype = prototype;
        }

        public override DbCommand CreateCommand()
        {
            var command = new StandInCommand { CommandText = prototype.CommandText, CommandType = prototype.CommandType };
            foreach (DbParameter parameter in prototype.Parameters)
            {
                command.Parameters.Add(new SqliteParameter { ParameterName = parameter.ParameterName, Direction = parameter.Direction, Value = parameter.Value });
            }

            return command;
        }
    }

    /// <summary>A SQLite connection that takes a SQL Server connection string.</summary>
    public sealed class StandInConnection : SqliteConnection
    {
        public override string ConnectionString
        {
            get => base.ConnectionString;
            set
            {
                var sqlServer = new DbConnectionStringBuilder { ConnectionString = value ?? string.Empty };
                base.ConnectionString = sqlServer.TryGetValue("Data Source", out object file) ? new SqliteConnectionStringBuilder { DataSource = file.ToString() }.ToString() : value;
            }
        }

        protected override DbProviderFactory DbProviderFactory => StandInProviderFactory.Instance;

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        public override void Open()
        {
            bool isNew = !File.Exists(DataSource);
            CreateFunction("SysUtcDateTime", () => DateTime.UtcNow);
            CreateFunction("DATEDIFF_MINUTE", (string start, string end) => start == null || end == null ? (long?)null : (Minutes(end) - Minutes(start)));
            CreateFunction("DURATION", (string start, string end) => Duration(Date(end) - Date(start)));
            base.Open();
            if (isNew)
            {
                using (var command = new SqliteCommand(Resource("Schema.sql"), this))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private static DateTime Date(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>Whole minutes since year 1, as T-SQL's DATEDIFF counts minute boundaries.</summary>
        private static long Minutes(string date) => Date(date).Ticks / TimeSpan.TicksPerMinute;

        /// <summary>"hh:mm:ss", the hours running past 24.</summary>
        private static string Duration(TimeSpan span) => ((int)span.TotalHours).ToString("00") + span.ToString(@"\:mm\:ss");

        internal static string Resource(string name)
        {
            using (var reader = new StreamReader(typeof(StandInConnection).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// A SQLite command that takes T-SQL as EF's SQL Server generator writes it, and runs a stored
    /// procedure (CommandType.StoredProcedure or "EXEC name") from its SQL in Procedures.sql.
    /// </summary>
    public sealed class StandInCommand : SqliteCommand
    {
        private static readonly Lazy<Dictionary<string, string>> Procedures = new Lazy<Dictionary<string, string>>(() =>
            Regex.Split(StandInConnection.Resource("Procedures.sql"), @"^-- PROCEDURE ", RegexOptions.Multiline).Skip(1)
                .ToDictionary(block => block.Substring(0, block.IndexOf('\n')).Trim(), block => block.Substring(block.IndexOf('\n')), StringComparer.OrdinalIgnoreCase));

        private CommandType commandType = CommandType.Text;

        public override CommandType CommandType
        {
            get => commandType;
            set => commandType = value;
        }

        public override string CommandText
        {
            get => base.CommandText;
            set => base.CommandText = value == null ? null : ToSqlite(value);
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            Match procedure = Regex.Match(CommandText, @"^\s*(?:EXEC(?:UTE)?\s+)?\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
            if (procedure.Success && (commandType == CommandType.StoredProcedure || Regex.IsMatch(CommandText, @"^\s*EXEC", RegexOptions.IgnoreCase)))
            {
                base.CommandText = Procedures.Value[procedure.Groups[1].Value];
                commandType = CommandType.Text;
            }

            return base.ExecuteReader(behavior);
        }

        /// <summary>Rewrites T-SQL where SQLite differs.</summary>
        internal static string ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = sql.Replace("[dbo].", string.Empty).Replace("(max)", string.Empty);
            sql = Regex.Replace(sql, @"\bINSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bDELETE\s+(?!FROM\b)", "DELETE FROM ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"scope_identity\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bDATEDIFF\s*\(\s*minute\s*,", "DATEDIFF_MINUTE(", RegexOptions.IgnoreCase);
            // The select that reads back a generated key follows its insert or update.
            sql = Regex.Replace(sql, @"^(\s*(?:INSERT|UPDATE)\b[^;]*?)\r?\n(SELECT\b)", "$1;\n$2", RegexOptions.IgnoreCase);
            return TopToLimit(sql);
        }

        /// <summary>"SELECT TOP (n) …" becomes "SELECT … LIMIT n", at the end of that select.</summary>
        private static string TopToLimit(string sql)
        {
            var top = new Regex(@"\bTOP\s*\(\s*([^()]+?)\s*\)\s*", RegexOptions.IgnoreCase);
            for (Match match = top.Match(sql); match.Success; match = top.Match(sql))
            {
                sql = sql.Remove(match.Index, match.Length);
                int depth = 0, end = match.Index;
                bool inText = false;
                for (; end < sql.Length && !(sql[end] == ')' && !inText && depth == 0); end++)
                {
                    char c = sql[end];
                    inText ^= c == '\'';
                    depth += inText ? 0 : c == '(' ? 1 : c == ')' ? -1 : 0;
                }

                sql = sql.Insert(end, " LIMIT " + match.Groups[1].Value + " ");
            }

            return sql;
        }
    }
}
