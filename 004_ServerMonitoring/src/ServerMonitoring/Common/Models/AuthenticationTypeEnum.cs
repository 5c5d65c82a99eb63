/*
 * Chooses Windows or SQL login; Windows is the default value 0.
 */
namespace ServerMonitoring.Common.Models
{
    public enum AuthenticationTypeEnum
    {
        Windows,
        Sql
    }
}
