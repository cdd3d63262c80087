using System;
using static Dali.Const;

namespace DaliCtrlDevices
{
    /// <summary>
    /// Measured lengths of one bus frame's levels, from the adapter's timing report: [0]=0x21,
    /// [1..2] frame id little-endian, [3] count, then the lengths in units of 4 us.
    /// </summary>
    public class FrameDetailedInfo
    {
        public int frameID;
        public DaliEvent r;
        /// <summary>Nothing was measured, so p1 means nothing.</summary>
        public bool CalcErr;
        /// <summary>The worst deviation from a nominal length, in percent of that side's tolerance.</summary>
        public int p1 = 0;
        /// <summary>Measured lengths of the successive levels, in microseconds.</summary>
        public int[] lengths;

        public FrameDetailedInfo(byte[] report)
        {
            frameID = report[1] + report[2] * 256;
            int n = Math.Min(report[3], report.Length - 4);
            lengths = new int[n];
            for (int i = 0; i < n; i++) lengths[i] = report[4 + i] * 4;
            CalcErr = n == 0;
            foreach (var us in lengths)
            {
                p1 = Math.Max(p1, Deviation(us));
            }
        }

        /// <summary>Deviation of one length from the nearer of the half bit and the double half bit.</summary>
        public static int Deviation(int us)
        {
            bool half = Math.Abs(us - BitUs.RXHalfBitNorm) <= Math.Abs(us - BitUs.RXDoubleHalfBitNorm);
            int norm = half ? BitUs.RXHalfBitNorm : BitUs.RXDoubleHalfBitNorm;
            int tolerance = us < norm
                ? norm - (half ? BitUs.RXHalfBitMin : BitUs.RXDoubleHalfBitMin)
                : (half ? BitUs.RXHalfBitMax : BitUs.RXDoubleHalfBitMax) - norm;
            return Math.Abs(us - norm) * 100 / tolerance;
        }
    }
}
