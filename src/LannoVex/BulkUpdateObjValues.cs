/*
 * Holds a name, a value, an IsWhere flag and an operator that defaults to "=".
 */
namespace LannoVex
{
    public class BulkUpdateObjValues
    {
        public bool IsWhere { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public string Operator { get; set; } = "=";
    }
}
