namespace LannoVex.SQLite
{
    /// <summary>
    /// Each trigger is held as a string and is null when not set.
    /// </summary>
    internal class TableTrigger
    {
        public string OnInsert { get; set; }
        public string OnModify { get; set; }
        public string OnDelete { get; set; }
        public string OnRename { get; set; }
    }
}
