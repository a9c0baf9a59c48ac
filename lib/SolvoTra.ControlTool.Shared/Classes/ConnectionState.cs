namespace SolvoTra.ControlTool.Shared.Classes
{
    /// <summary>
    /// The state of the connection to a master. Going offline closes the connection (e.g. to free
    /// the serial port), so a master is either offline or connected and online; the app's files
    /// name the connected state three ways, which share one value.
    /// </summary>
    public enum ConnectionState
    {
        Offline = 0,
        Online = 1,
        Connected = Online,
        ConnectedOnline = Online
    }
}
