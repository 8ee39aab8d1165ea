using System;
using System.Runtime.InteropServices;

namespace velnotec.mimeRia.mimeRia232
{
    /// <summary>High-Resolution DateTime Class</summary>
    /// Provides up to 1 microsecond resolution date/time information. <br></br>
    /// Usage: HighResolutionDateTime.Now <br></br>
    /// Above usage gives same result as ordinary call to DateTime.Now (but with up to 1 microsecond resolution) <br></br>
    [ComVisible(false)]
    public class HighResolutionDateTime
    {
        [DllImport("kernel32")]
        private static extern uint QueryPerformanceCounter(ref long t);
        [DllImport("kernel32")]
        private static extern uint QueryPerformanceFrequency(ref long t);

        private static bool Initialized = false;
        private static long ClockFrequency = 0L;
        private static long ClockTicksOffset = 0L;
        // The runtime runs this once, before any other thread can read the clock.
        static HighResolutionDateTime()
        {
            Initialize();
        }
        private static void Initialize()
        {
            // Set before computing the offset, because NowTicks calls Initialize while Initialized
            // is false, and setting it later would recurse without end.
            Initialized = true;
            QueryPerformanceFrequency(ref ClockFrequency);
            // The offset maps counter-based ticks onto wall-clock time. When ClockFrequency is
            // zero, both sides read the system clock, so the offset is about zero.
            ClockTicksOffset = NowTicks - DateTime.Now.Ticks;
        }

        /// <summary>High-Resolution DateTime.Now, i.e. up to 1 microsecond precision</summary>
        public static DateTime Now
        {
            get
            {
                return new DateTime(NowTicks - ClockTicksOffset);
            }
        }

        /// <summary>High-Resolution DateTime.Now.Ticks, i.e. up to 1 microsecond precision</summary>
        public static long NowTicks
        {
            get
            {
                if (!Initialized)
                {
                    Initialize();
                }

                // A zero frequency means no performance counter was reported, so the system clock
                // is used instead.
                if (ClockFrequency == 0)
                {
                    return DateTime.Now.Ticks;
                }

                long t = 0L;
                QueryPerformanceCounter(ref t);

                // Converts counter counts to 100 ns DateTime ticks. For example, a frequency of
                // 10,000,000 gives a divisor of 1, so ticks equal t.
                return (long)(t / ((float)ClockFrequency / 10000000.0));
            }
        }
    }
}
