namespace LannoVex.SQLite
{
    /// <summary>
    /// brararia Database types
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// not specific
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Brararia DB       
        /// </summary>
        Main = 1,

        /// <summary>
        /// Brararia Sync Database
        /// </summary>
        Sync = 2,

        /// <summary>
        /// Values are explicit; a new type needs an unused number, the next free one being 4.
        /// </summary>
        PermanentFileLog = 3
    }
}
