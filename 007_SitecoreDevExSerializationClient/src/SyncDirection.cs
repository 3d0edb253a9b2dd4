namespace Sitecore.DevEx.Serialization.Client
{
    /// <summary>
    /// Represents sync mode in client side synchronization tasks.
    /// </summary>
    public enum SyncDirection
    {
        /// <summary>
        /// Initiates syncronization from client to server.
        /// Client is the source of data - this mode shall be used to
        /// deploy local changes and updates to server (content and code).
        /// </summary>
        Push,

        /// <summary>
        /// Initiates syncronization from server to client.
        /// Server is the source of data - this mode shall be used
        /// to restore data from server to client.
        /// </summary>
        Pull
    }
}
