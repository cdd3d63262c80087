/*
 * Runs a repeated frame-echo test over a list of DaliUSB devices. Init stores the list, and Run
 * arms or disarms the test. Process is called repeatedly: it builds a three-byte frame from the
 * mode, sends it through the first device and sets st to 1. Check receives incoming events and
 * sets st to 3 when an event with devid 1 reports a bus frame equal to the last one sent. The next
 * Process call then counts that match in ph, shows the count and sends again, until the count
 * passes 65535.
 */
using DaliCtrlDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ValdaRex
{
    static class test1
    {
        /// <summary>
        /// -1 means idle; otherwise it is the count of matched frames, which mode 1 also uses as
        /// the address.
        /// </summary>
        static int ph = -1;
        static int ph1 = 0;
        /// <summary>
        /// 0 means send the next frame, 1 means waiting for an echo, and 3 means the echo matched.
        /// </summary>
        static int st = 0;

        static int mode = 0;
        static byte[] sendedFrame = new byte[3];

        private static List<byte[]> testframes0 = new List<byte[]>
    {
        new byte[]{ 0, 0, 0},
        new byte[]{ 0xff, 0xff, 0xff},
        new byte[]{ 0x55, 0x55, 0x55},
        new byte[]{ 0xaa, 0xaa, 0xaa}
    };

        private static TextBox txtRes = null;
        private static List<DaliUSB> DU = null;

        public static void Init(List<DaliUSB> DUList)
        {
            DU = DUList;
        }
        public static void setTextboxRes(TextBox res = null)
        {
            txtRes = res;
        }

        /// <summary>
        /// Calling Run while a test is active stops it, so the same call toggles the test; fewer
        /// than two devices always leaves it idle. Resetting ph1 makes mode 0 start from 0x00.
        /// </summary>
        public static void Run(int newMode)
        {
            mode = newMode;
            ph1 = 0;
            if (DU == null) return;
            if (DU.Count() < 2)
            {
                ph = -1;
                return;
            }
            if (ph == -1)
                ph = 0;
            else
            {
                ph = -1;
            }
            st = 0;
        }

        public static void Check(DaliEvent r)
        {
            if (ph == -1) return;
            if (r.devid != 1) return;
            if ((r.Type != DaliEvent.RType.Sended) ||
                (r.Source != DaliEvent.RSrc.BUS))
                return;
            // Only st changes here; Process acts on the value 3 at its next call.
            if ((r.Frame[0] == sendedFrame[0]) &&
                (r.Frame[1] == sendedFrame[1]) &&
                (r.Frame[2] == sendedFrame[2]))
            st = 3;
        }
        public static void test0()
        {
            // This loop variable shadows the ph field, so test0 leaves the test state unchanged.
            for (int ph = 0; ph < 4; ph++)
            {
                sendedFrame[0] = (byte)App.rnd.Next(0, 255);
                sendedFrame[1] = (byte)App.rnd.Next(0, 255);
                sendedFrame[2] = (byte)App.rnd.Next(0, 255);
                byte flags = 0x20;
                DU[0].SendReport(new byte[10] { 0x00, 0x12, sendedFrame[0], flags, 3, 0,
                sendedFrame[0], sendedFrame[1], sendedFrame[2], 0x00});
                DU[1].SendReport(new byte[10] { 0x00, 0x12, sendedFrame[0], flags, 3, 0,
                    sendedFrame[2], sendedFrame[1], sendedFrame[0], 0x00});
            }
        }
        public static void Process()
        {
            if (ph == -1) return;
            if (st == 3)
            {
                ph++;
                st = 0;
                txtRes?.Invoke((MethodInvoker)delegate { txtRes.Text = ph.ToString(); });
            }
            // The count stops at 65536, so mode 1 sends addresses 0 through 65535.
            if (ph > UInt16.MaxValue)
            {
                ph = -1;
                st = 0;
                txtRes?.Invoke((MethodInvoker)delegate { txtRes.Text = "END"; });
                return;
            }
            if (st == 0)
            {
                if (mode == 0)
                {//charset 
                    // Puts the same nibble in both halves, so ph1 5 gives 0x55, cycling from 0x00
                    // to 0xFF in 16 steps.
                    byte val = (byte)(ph1 * 16 + ph1);
                    sendedFrame[0] = val;
                    sendedFrame[1] = val;
                    sendedFrame[2] = val;
                    ph1++;
                    if (ph1 > 15) ph1 = 0;
                }
                else
                if (mode == 1)
                {//addr
                    sendedFrame[0] = 0;
                    // Splits the count into high and low bytes, so ph 300 gives 1 and 44.
                    sendedFrame[1] = (byte)(ph / 256);
                    sendedFrame[2] = (byte)(ph % 256);
                }
                else
                {//zeroframe
                    sendedFrame[0] = 0;
                    sendedFrame[1] = 0;
                    sendedFrame[2] = 0;
                }

                byte flags = 0x20;
                DU[0].SendReport(new byte[10] { 0x00, 0x12, sendedFrame[0], flags, 6, 0,
                sendedFrame[0], sendedFrame[1], sendedFrame[2], 0x00});
                // No new frame is sent until Check reports a match, so a lost echo stalls the
                // test.
                st = 1;
            }
        }
    }
}
