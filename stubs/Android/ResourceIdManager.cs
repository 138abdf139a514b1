// Stand-in for the Android runtime's ResourceIdManager, which the head's generated Resource classes call.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// On the phone this copies the final resource ids into the Resource classes of the
        /// libraries the head references. The head here references no Android library, so there
        /// are no ids to update.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
