/*
 * Shared static constants: a tick count and two year values, NullYear and NotNullYear.
 */
namespace LannoVex.SQLite
{
    internal class DateTimeDefaults
    {
        public static readonly long DTTicks = 552877920000000000L;
        public static readonly int NullYear = 1753;
        public static readonly int NotNullYear = 1754;
    }
}
