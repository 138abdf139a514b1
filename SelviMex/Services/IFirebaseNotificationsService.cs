namespace SelviMex.Services
{
    /// <summary>
    /// Push topics of the platform head; the start registers its implementation with DependencyService.
    /// </summary>
    public interface IFirebaseNotificationsService
    {
        void Subscribe(string topic);

        void Unsubscribe(string topic);
    }
}
