/*
 * Holds key values in two forms, one named by virtual column and one by real column, each with a
 * value and a raw value.
 */
namespace LannoVex.SQLite
{
    public class pkColumnObject
    {
        public string columnVirtualName { get; set; }
        public object Value { get; set; }
        public object rawValue { get; set; }
    }
    public class pkColRealNameObject
    {
        public string columnName { get; set; }
        public object Value { get; set; }
        public object rawValue { get; set; }
    }
}
