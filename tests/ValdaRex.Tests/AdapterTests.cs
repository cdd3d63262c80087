/*
 * Checks DaliUSB and DaliEvent against a simulated bus. Each test opens adapters on a fresh SimBus
 * or builds events from raw reports, then compares decoded source, command names, answers and
 * timing bands. The constructor reloads the command table before every test, since event naming
 * depends on it.
 */
using System.Linq;
using DaliBusStandIn;
using DaliCtrlDevices;
using Xunit;
using static ValdaRex.Tests.TheProgram;

namespace ValdaRex.Tests
{
    /// <summary>DaliUSB on the stand-in bus, and the decoding of its reports into events.</summary>
    public class AdapterTests
    {
        public AdapterTests()
        {
            Dali.CommandList.Load_from_resource(DaliUsb.Properties.Resources.dali_csv);
        }

        [Fact]
        public void SentFrame_IsHostOnTheSender_AndBusOnTheOther_WithTimingInfo()
        {
            // Two adapters share one bus. The sender sees its own frame as HOST followed by the
            // answer; the other adapter sees it as BUS, tagged with the same frameID.
            var du = OpenAdapters(new SimBus());
            du[0].SendFrame(new byte[] { 0x01, 0x90 }, false);
            var host = Collect(du[0], 2);
            var seen = Collect(du[1], 2);
            Assert.Equal("[0]:HOST", host[0].p_Source);
            Assert.Equal($"[1]:BUS:{host[0].frameID}", seen[0].p_Source);
            Assert.Equal("QUERY_STATUS", seen[0].p_CmdShort);
            Assert.Same(host[0], host[0].fdi.r);
            Assert.Equal(0, host[0].p_w);
            Assert.Equal(DaliEvent.RType.Answer, host[1].Type);
            Assert.Same(host[0], host[1].previous);
        }

        [Fact]
        public void Query_ReturnsTheGearsAnswer_OrNothingWhereNoGearIs()
        {
            var du = OpenAdapters(new SimBus());
            Assert.Equal((byte?)0x04, du[0].Query(new byte[] { 0x01, 0x90 }));
            // The second address gets no answer, so Query returns null and the sender's fourth
            // event is the no-answer event.
            Assert.Null(du[0].Query(new byte[] { 0x03, 0x90 }));
            Assert.Equal("Нет ответа", Collect(du[0], 4)[3].p_CmdShort);
        }

        [Theory]
        [InlineData(new byte[] { 104, 208, 104 }, 0)]
        [InlineData(new byte[] { 104, 92 }, 1)]
        [InlineData(new byte[] { 88, 208 }, 2)]
        [InlineData(new byte[] { 240, 104 }, 2)]
        [InlineData(new byte[] { 104, 130 }, 3)]
        [InlineData(new byte[0], 3)]
        public void TimingReport_GivesTheQualityBand_AndFailedCalculationIsNotOk(byte[] lengths, int band)
        {
            // The 64-byte timing block carries the number of lengths at byte 3 and the lengths
            // themselves from byte 4; the other set bytes are the same in every case.
            var timing = new byte[64];
            timing[0] = 0x21;
            timing[1] = 7;
            timing[3] = (byte)lengths.Length;
            lengths.CopyTo(timing, 4);
            var r = DaliEvent.FromReport(0, Report(0x11, 0x73, 0x01, 0x90, 10, 7), null, new FrameDetailedInfo(timing));
            Assert.Equal(band, r.p_w);
            // An empty length list must give band 3 and the calculation-error text.
            if (lengths.Length == 0) Assert.Equal("Ошибка в процессе рассчета", r.p_Q);
        }

        [Theory]
        [InlineData(0xFF, 0x00, "CMD", "Broadcast", "TURN_OFF")]
        [InlineData(0xFD, 0x00, "CMD", "Broadcast unaddressed", "TURN_OFF")]
        [InlineData(0x01, 0x90, "QUERY", "A0", "QUERY_STATUS")]
        [InlineData(0x81, 0x05, "CMD", "G0", "RECALL_MAX_LEVEL")]
        [InlineData(0xA3, 0x80, "SPECIAL", "*", "DTR0 128 (0x80)")]
        [InlineData(0x02, 0xFE, "DAPC", "A1", "DAPC 254 (0xFE)")]
        public void ForwardFrame_IsNamedByTheCommandTable(byte a, byte b, string type, string addr, string command)
        {
            // Only the two frame bytes change between cases; the expected names all come from the
            // loaded command table.
            var r = DaliEvent.FromReport(0, Report(0x11, 0x73, a, b, 10, 1));
            Assert.Equal(new[] { type, addr, command }, new[] { r.p_CmdType, r.p_Addr, r.p_CmdShort });
        }
    }
}
