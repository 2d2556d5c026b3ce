namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    /// <summary>
    /// A service's status was set; status is the new value.
    /// </summary>
    public delegate void ServiceStatusEventHandler(IServiceStatus service, int status);
}
