/*
 * CurrentObj holds a name, value, type, ID and CurrentUsing number; RuntimeVars extends it with a
 * KeepInMem flag.
 */
namespace LannoVex.SQLite
{
    internal class RuntimeVars : CurrentObj
    {
        public bool KeepInMem { get; set; }
    }

    internal class CurrentObj
    {
        public int Typ { get; set; }
        public int Id { get; set; }
        public int CurrentUsing { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
