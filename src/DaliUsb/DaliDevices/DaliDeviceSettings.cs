/*
 * Sends DALI frames to one gear address through a DaliUSB adapter. One call saves the gear's
 * persistent variables; DimmerStatus reads a status answer into flags and formats them as text.
 */
using Dali;
using DaliCtrlDevices;

namespace DaliUsb.DaliDevices
{
    internal static class DaliDeviceSettings
    {
        public static bool SavePersistantVariables(DaliUSB du, byte addr)
        {
            // With no adapter this returns false and sends nothing; otherwise it returns whatever
            // SendFrame reports.
            if (du == null) return false;
            return du.SendFrame(new byte[] { addr, (byte)DaliCmd.SAVE_PERSISTENT_VARIABLES }, true);
        }

        /// <summary>A DT4 (phase-cut) dimmer's status, as QUERY DIMMER STATUS answers it.</summary>
        public class DimmerStatus
        {
            public bool Known = false;
            public bool LineDimmingCurve = false;
            public bool TrailingEdge = false;
            public bool LeadingEdge = false;

            /// <summary>False when there is no answer; the last status is then kept.</summary>
            public bool Query(DaliUSB du, byte addr)
            {
                if (du == null) return false;
                // The fixed two-byte frame goes out first and its result is ignored; the query
                // frame follows it.
                du.SendFrame(new byte[] { 0xC1, 0x04 }, false);
                byte? answer = du.Query(new byte[] { addr, 0xEF });
                if (answer == null) return false;
                // Each flag is one bit of the answer, and other bits are ignored. Example: 0x12
                // sets TrailingEdge and the linear curve and leaves LeadingEdge false.
                LeadingEdge = (answer & 0x01) != 0;
                TrailingEdge = (answer & 0x02) != 0;
                LineDimmingCurve = (answer & 0x10) != 0;
                Known = true;
                return true;
            }

            public override string ToString()
            {
                if (!Known) return "Неизвестно";
                // When both edge bits are set, trailing edge is shown; when neither is set, the
                // undefined text is shown.
                string edge = TrailingEdge ? "по заднему фронту (Trailing Edge)"
                    : LeadingEdge ? "по переднему фронту (Leading Edge)" : "не определено";
                return "Кривая диммирования: " + (LineDimmingCurve ? "линейная" : "логарифмическая")
                    + "\r\nУправление: " + edge;
            }
        }
    }
}
