/*
 * Drives one device at a fixed address over a DaliUSB link: four setters switch the dimming curve
 * or edge mode, and SaveSettings stores persistent variables. Each setter sends the same three
 * frames with a different first data byte. It then refreshes Settings.dimmerStatus through
 * QueryDimmerStatus and succeeds only when the read-back flag matches the requested mode. Settings
 * is public shared state, so after a setter returns, callers can read the status the device
 * reported.
 */
using DaliCtrlDevices;

namespace DaliUsb.DaliDevices
{
    internal class DaliMosfet
    {
        public class settings
        {
            public DaliDeviceSettings.DimmerStatus dimmerStatus = new DaliDeviceSettings.DimmerStatus();
        }

        private DaliUSB du;
        public settings Settings = new settings();

        // device address
        private byte addr = 1;

        public DaliMosfet(DaliUSB du, byte addr)
        {
            this.du = du;
            this.addr = addr;
        }

        /// <summary>
        /// Guards only against a null du; whether the link is attached is not checked.
        /// </summary>
        private bool _check()
        {
            if (du == null)
            {
                return false;
            }

            return true;
        }

        public bool SaveSettings() { return DaliDeviceSettings.SavePersistantVariables(du, addr); }

        public bool QueryDimmerStatus()
        {
            return Settings.dimmerStatus.Query(du, addr);
        }

        public bool SetDimmingCurveLog()
        {
            if (_check() == false)
            {
                return false;
            }

            // Only this byte differs between the setters: 0x00 log, 0x01 line, 0x80 leading edge,
            // 0xC0 trailing edge.
            du.SendFrame(new byte[] { 0xA3, 0x00 }, false);
            du.SendFrame(new byte[] { 0xC1, 0x04 }, false);
            du.SendFrame(new byte[] { addr, 0xE1 }, true);

            // The frames were already sent, so a false return does not mean the device stayed
            // unchanged.
            if (QueryDimmerStatus() == false)
            {
                return false;
            }

            // Log is confirmed by LineDimmingCurve reading false.
            if (Settings.dimmerStatus.LineDimmingCurve == false)
            {
                return true;
            }

            return false;
        }

        public bool SetDimmingCurveLine()
        {
            if (_check() == false)
            {
                return false;
            }

            du.SendFrame(new byte[] { 0xA3, 0x01 }, false);
            du.SendFrame(new byte[] { 0xC1, 0x04 }, false);
            du.SendFrame(new byte[] { addr, 0xE1 }, true);

            if (QueryDimmerStatus() == false)
            {
                return false;
            }

            if (Settings.dimmerStatus.LineDimmingCurve == true)
            {
                return true;
            }

            return false;
        }

        public bool SetEdgeLeading()
        {
            if (_check() == false)
            {
                return false;
            }

            du.SendFrame(new byte[] { 0xA3, 0x80 }, false);
            du.SendFrame(new byte[] { 0xC1, 0x04 }, false);
            du.SendFrame(new byte[] { addr, 0xE1 }, true);

            if (QueryDimmerStatus() == false)
            {
                return false;
            }

            // Leading edge is confirmed when TrailingEdge reads false, so both edge setters check
            // the same flag.
            if (Settings.dimmerStatus.TrailingEdge == false)
            {
                return true;
            }

            return false;
        }

        public bool SetEdgeTrailing()
        {
            if (_check() == false)
            {
                return false;
            }

            du.SendFrame(new byte[] { 0xA3, 0xC0 }, false);
            du.SendFrame(new byte[] { 0xC1, 0x04 }, false);
            du.SendFrame(new byte[] { addr, 0xE1 }, true);

            if (QueryDimmerStatus() == false)
            {
                return false;
            }

            if (Settings.dimmerStatus.TrailingEdge == true)
            {
                return true;
            }

            return false;
        }
    }
}
