/*
 * Names the states a user session can be in, numbered implicitly from 0 (Active) to 9
 * (Initializing).
 */
namespace ServerMonitoring.Common.Models
{
    public enum SessionDataState
    {
        Active,
        Connected,
        ConnectQuery,
        Shadowing,
        Disconnected,
        Idle,
        Listening,
        Resetting,
        Down,
        Initializing
    }
}
