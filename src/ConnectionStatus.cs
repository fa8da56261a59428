namespace SELVEREN.Common
{
    /// <summary>
    /// Answers from the native connected-state call only; the returned flags are discarded, so
    /// callers get a yes or no with no connection type.
    /// </summary>
    public static class ConnectionStatus
    {
        public static bool InternetConnectionActive
        {
            get
            {
                InternetConnectionState flags = (InternetConnectionState)0;

                // variable to hold reserved value... this must be left 0
                int rvalue = 0;

                // check for internet connection... if active, 'active' will be true... if 'active' is false, then no connection
                bool active = NativeMethods.InternetGetConnectedState(ref flags, rvalue);

                return active;
            }
        }
    }
}
