namespace Verification.Utilities
{
    /// <summary>
    /// Interface for pages
    /// </summary>
    public interface PageInterface
    {
        /// <summary>
        /// Closes the page and performs any necessary cleanup.
        /// </summary>
        void Close();

        /// <summary>
        /// Enables or disables log output based on the provided flag.
        /// </summary>
        /// <param name="flag">The flag indicating whether to enable or disable log output.</param>
        /// <remarks>
        /// You can add the corresponding code in the Save and Load functions based on the Log 'flag'
        /// to save memory and speed up processing.
        /// </remarks>
        void LogEnable(uint flag);
    }
}
