namespace Elretra.Service.Contracts
{
    /// <summary>
    /// Which of a service's endpoints is meant: query, monitor or control.
    /// </summary>
    public enum ServiceType
    {
        Query,
        Monitor,
        Control
    }
}
