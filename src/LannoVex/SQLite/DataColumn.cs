/*
 * Holds one column value of a row and its key flag, and marks a blob whose content must still be
 * fetched.
 */
namespace LannoVex.SQLite
{
    internal class DataColumn
    {
        public string Name { get; set; }
        public bool IsPk { get; set; }
        public object Content { get; set; }
        public bool BlobEmptyFilledFromSelect { get; set; }
    }
}
