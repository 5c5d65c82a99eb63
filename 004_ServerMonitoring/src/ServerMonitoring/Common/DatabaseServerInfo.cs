/*
 * Asks the SQL Server behind the product's configured connection string for its edition and
 * product version in one scalar query.
 */
using System.Data.SqlClient;
using ServerMonitoring.Common.Facades;

namespace ServerMonitoring.Common
{
    internal static class DatabaseServerInfo
    {
        /// <summary>"edition|version" of the SQL Server that holds the database.</summary>
        internal static string GetProductInfo()
        {
            using (SqlConnection connection = new SqlConnection(DBInstallationFacad.ConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("SELECT CAST(SERVERPROPERTY('Edition') AS nvarchar(128)) + '|' + CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", connection))
                {
                    // A NULL result comes back as DBNull, whose ToString is an empty string.
                    return command.ExecuteScalar().ToString();
                }
            }
        }
    }
}
