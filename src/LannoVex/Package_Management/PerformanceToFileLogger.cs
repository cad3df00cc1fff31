/*
 * Offers a static WriteLog(message, args) entry point whose body does nothing.
 */
namespace LannoVex.Package_Management
{
    class PerformanceToFileLogger
    {
        internal static void WriteLog(string what, params object[] args)
        {
        }
    }
}
