namespace LannoVex.SQLite
{
    /// <summary>
    /// Authentification types you can use to authenticate to gain access to a PackageModel.
    /// </summary>
    public enum AuthenticateMethod
    {
        /// <summary>
        /// Authentification to Remote Database.
        /// </summary>
        Remote,

        /// <summary>
        /// Authentification to local TL_Recieved Entries.
        /// </summary>
        Local
    }
}
