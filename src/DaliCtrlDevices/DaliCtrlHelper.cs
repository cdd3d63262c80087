/*
 * Sends x and y to the device at addr as two frame sequences, returning false without sending when
 * the DaliUSB link is null or detached.
 */
using DaliUsb.DaliDevices;

namespace DaliCtrlDevices
{
    static class DaliCtrlHelper
    {
        public static bool SendRGBW(DaliUSB du, int x, int y, byte addr)
        {
            if (du == null) return false;
            if (!du.Attached) return false;
            // x is sent high byte first: 0x1234 gives 0x12 then 0x34, and bits above 16 are
            // dropped by the byte casts.
            du.SendFrame(new byte[] { 0xc3, (byte)(x >> 8) }, false);
            du.SendFrame(new byte[] { 0xa3, (byte)x }, false);
            du.SendFrame(new byte[] { 0xc1, 0x08 }, false);
            du.SendFrame(new byte[] { addr, 0xe0 }, true);
            du.SendFrame(new byte[] { 0xc1, 0x08 }, false);
            du.SendFrame(new byte[] { addr, 0xe2 }, false);

            // Repeats the x block for y, with 0xe1 in place of 0xe0.
            du.SendFrame(new byte[] { 0xc3, (byte)(y >> 8) }, false);
            du.SendFrame(new byte[] { 0xa3, (byte)y }, false);

            du.SendFrame(new byte[] { 0xc1, 0x08 }, false);
            du.SendFrame(new byte[] { addr, 0xe1 }, true);
            du.SendFrame(new byte[] { 0xc1, 0x08 }, false);
            du.SendFrame(new byte[] { addr, 0xe2 }, false);

            return true;
        }
    }
}
