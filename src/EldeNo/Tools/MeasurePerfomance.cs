/*
 * Debug-only stopwatch wrapper that accumulates time over several Start and Stop calls and counts
 * the runs. Because Reset, Start, Stop and WriteToConsole carry Conditional("DEBUG"), calls to
 * them are removed from builds without the DEBUG symbol, so Elapsed and Count stay 0 there.
 */
using System.Diagnostics;

namespace EldeNo.Tools
{
    public class MeasurePerfomance
    {
        private string name;
        private bool disable;
        Stopwatch sw = new Stopwatch();
        private int count;

        MeasurePerfomance()
        {
            
        }

        /// <summary>
        /// Total milliseconds over all Start and Stop pairs since creation or Reset.
        /// </summary>
        public long Elapsed => sw.ElapsedMilliseconds;
        public int Count => count;

        public static MeasurePerfomance CreateAndStart(string name)
        {
            var m = new MeasurePerfomance();
            m.name = name;
            return m;
        }
        public static MeasurePerfomance Create(string name, bool disable = false)
        {
            var m = new MeasurePerfomance();
            m.name = name;
            m.disable = disable;
            return m;
        }
        [Conditional("DEBUG")]
        public void Reset()
        {
            count = 0;
            sw = new Stopwatch();
        }
        [Conditional("DEBUG")]
        public void Start()
        {
            count++;
            sw.Start();
        }
        [Conditional("DEBUG")]
        public void Stop(bool outputToConsole = true)
        {
            sw.Stop();
        }

        [Conditional("DEBUG")]
        public void WriteToConsole()
        {
            if (disable)
                return;

            long e = sw.ElapsedMilliseconds;
            if (count > 1)
            {
                // Integer average, for example 1000 ms over 3 runs logs avg:333.
                DebugUtil.Log("Measured Perfomance: " + name + " (" + e + ") count: " + count + " avg:" + e / count);
            }
            else
            {
                DebugUtil.Log("Measured Perfomance: " + name + " (" + e + ")");
            }
        }
    }
}
