/*
 * Holds DALI timing limits in microseconds as min, normal and max triples, kept separately for
 * transmitting and receiving. The fields are public static and not readonly, so they can be
 * changed at run time.
 */
namespace Dali
{
    public static class Const
    {
#pragma warning disable 1591
        // Межбитовые и межсимвольные таймауты в мкс
    public class FrameTimingUs
    {
        public static int AnswerStartMin = 2400;

        public static int AnswerStartMax = 12500;
    }
    // Тайминги битов при приёме и передаче в мкс
    public class BitUs
        {
            /// <summary>
            /// The transmit window, 367 to 467, is narrower than the receive window, 333 to 500,
            /// around the same nominal 417.
            /// </summary>
            public static int TXHalfBitMin = 367;

            public static int TXHalfBitNorm = 417;

            public static int TXHalfBitMax = 467;

            // Двойной полубит
            public static int TXDoubleHalfBitMin = 733;

            /// <summary>
            /// Each double half-bit value is about twice its half-bit value: 417 × 2 ≈ 833.
            /// </summary>
            public static int TXDoubleHalfBitNorm = 833;

            public static int TXDoubleHalfBitMax = 933;

            public static int RXHalfBitMin = 333;

            public static int RXHalfBitNorm = 417;

            public static int RXHalfBitMax = 500;

            // Двойной полубит
            public static int RXDoubleHalfBitMin = 667;

            public static int RXDoubleHalfBitNorm = 833;

            public static int RXDoubleHalfBitMax = 1000;
        }
#pragma warning restore 1591
    }
}
