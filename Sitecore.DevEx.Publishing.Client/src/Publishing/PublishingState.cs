namespace Sitecore.DevEx.Publishing.Client.Publishing
{
    /// <summary>
    /// The state codes that can be returned
    /// </summary>
    public enum PublishingState
    {
        /// <summary>
        /// Zero is the enum default, so a status with an unset code reads as NotFound.
        /// </summary>
        NotFound = 0,
        Failed = 10,
        Running = 20,
        Completed = 30,
    }
}
