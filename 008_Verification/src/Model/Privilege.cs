namespace Verification.Model
{
    /// <summary>
    /// Enumerates the different levels of privilege.
    /// </summary>
    public enum Privilege
    {
        /// <summary>
        /// User privilege.
        /// </summary>
        USER,

        /// <summary>
        /// SD privilege.
        /// </summary>
        SD,

        /// <summary>
        /// Password privilege.
        /// </summary>
        PSWD,

        /// <summary>
        /// Lazy man privilege.
        /// </summary>
        LazyMan
    }
}
