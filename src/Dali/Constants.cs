namespace Dali
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public static class Const
    {
#pragma warning disable 1591
        //
        //    Сводка:
        //        //<!<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< Межбитовые и межсимвольные таймауты в мкс >>>>>>>>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public class FrameTimingUs
    {
        public FrameTimingUs()
        {
        }

        /// <summary>
        /// Allowed delay before a reply starts, in microseconds.
        /// </summary>
        public static int AnswerStartMin = 2400;

        public static int AnswerStartMax = 12500;
    }
    //
    //    Сводка:
    //        //<<<<<<<<<<<<<<< Тайминги битов при приёме и передаче в мкс >>>>>>>>>>>>>>>

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    public class BitUs
        {
            public BitUs()
            {
            }

            
            /// <summary>
            /// Transmit half-bit limits in microseconds, with nominal 417 and a window of plus or
            /// minus 50.
            /// </summary>
            public static int TXHalfBitMin = 367;

            //
            //    Сводка:
            //        417
            public static int TXHalfBitNorm = 417;

            //
            //    Сводка:
            //        467
            public static int TXHalfBitMax = 467;

            //
            //    Сводка:
            //        Двойной полубит; 733
            public static int TXDoubleHalfBitMin = 733;

            //
            //    Сводка:
            //        833
            public static int TXDoubleHalfBitNorm = 833;

            //
            //    Сводка:
            //        933
            public static int TXDoubleHalfBitMax = 933;

            //
            //    Сводка:
            //        333
            public static int RXHalfBitMin = 333;

            //
            //    Сводка:
            //        417
            public static int RXHalfBitNorm = 417;

            //
            //    Сводка:
            //        500
            public static int RXHalfBitMax = 500;

            //
            //    Сводка:
            //        Двойной полубит; 667
            public static int RXDoubleHalfBitMin = 667;

            //
            //    Сводка:
            //        833
            public static int RXDoubleHalfBitNorm = 833;

            //
            //    Сводка:
            //        1000
            public static int RXDoubleHalfBitMax = 1000;
        }
#pragma warning restore 1591
    }
}
