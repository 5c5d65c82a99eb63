namespace ServerMonitoring.Common.Models
{

    //https://msdn.microsoft.com/en-us/library/aa395830(v=vs.85).aspx
    public enum SessionDataState
    {
        //Indicates that the client is actively connected to a session.
        Active,
        //Indicates that the client is connected to a session, but has not logged on yet.	
        Connected,
        //Indicates that the client session is in the process of connecting to a remote desktop session. This is an intermediate state of the disconnected session.
        ConnectQuery,
        //Indicates that the client session is shadowing another session.
        Shadowing,
        //Indicates that the client is not logged on to any session.
        Disconnected,
        //Indicates that the client is idle and waiting for a connection.
        Idle,
        //Indicates that the client is listening for a connection.
        Listening,
        //Indicates that the client is executing the logoff process.
        Resetting,
        //Indicates that the client is down.
        Down,
        //Indicates that the client is initializing.
        Initializing
    }
}
