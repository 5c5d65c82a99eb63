/*
 * Operating systems numbered from 1, so a default 0 matches none.
 */
namespace ServerMonitoring.Common
{
    public enum OsEnum
    {
        Windows=1,
        Linux,
        OSX
    }
}
