namespace ServerMonitoring.Common
{
    internal static class Constants
    {
        internal const string Slash = "/";
        internal const string PdfExtension = ".pdf";
        internal const string DocxExtension = ".docx";

        internal const string SQLDATAFILEQUERY = "SELECT physical_name, type_desc FROM sys.database_files WHERE type_desc = 'ROWS'";
        internal const string SQL_VERSION = "SELECT @@VERSION";
        /// <summary>Size in MB of the files of the database named @DatabaseName.</summary>
        internal const string GET_DATABASE_SIZE = "SELECT SUM(CAST(size AS bigint)) * 8 / 1024.0 FROM sys.master_files WHERE database_id = DB_ID(@DatabaseName)";
        /// <summary>Size in MB of the current database's log files.</summary>
        internal const string GET_LOG_SIZE = "SELECT SUM(CAST(size AS bigint)) * 8 / 1024.0 FROM sys.database_files WHERE type_desc = 'LOG'";
    }
}
