namespace ObriMex.Services
{
    /// <summary>
    /// Context is the platform's context object, handed in by the platform project.
    /// </summary>
    public interface IDeviceIdService
    {
        object Context { get; set; }

        void SetOriginalDeviceId(string id);

        string GetDeviceId();
    }
}
