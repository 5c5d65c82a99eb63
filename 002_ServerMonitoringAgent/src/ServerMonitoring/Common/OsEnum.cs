/*
 * Identifies an operating system with explicit values 1 to 3, so 0 matches no member.
 */
namespace ServerMonitoring.Common
{
    public enum OsEnum
    {
        Windows =1,
        Linux =2,
        OSX = 3
    }
}
