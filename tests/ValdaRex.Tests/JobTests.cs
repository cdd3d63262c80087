/*
 * Tests the DaliMosfet dimmer and DaliCtrlHelper.SendRGBW on private SimBus instances with two
 * open adapters. Settings are checked by reading them back, and frames are checked as the second
 * adapter receives them.
 */
using System.Linq;
using DaliBusStandIn;
using DaliCtrlDevices;
using DaliUsb.DaliDevices;
using Xunit;
using static ValdaRex.Tests.TheProgram;

namespace ValdaRex.Tests
{
    /// <summary>The MOSFET dimmer window's and the colour tool's work on the stand-in bus.</summary>
    public class JobTests
    {
        [Fact]
        public void Mosfet_SetCurveAndEdge_AreReadBackFromTheDimmer()
        {
            var bus = new SimBus();
            // OpenAdapters gives this test its own bus, so the gear state it changes is kept apart
            // from the started program's shared Bus.
            var du = OpenAdapters(bus);
            var dimmer = new DaliMosfet(du[0], 0x01);
            Assert.True(dimmer.SetEdgeTrailing());
            Assert.True(dimmer.SaveSettings());
            Assert.True(dimmer.SetDimmingCurveLine());
            // A separate object at the same address reads the status back over the bus. It does
            // not reuse the object that set it.
            var later = new DaliMosfet(du[0], 0x01);
            Assert.True(later.QueryDimmerStatus());
            Assert.True(later.Settings.dimmerStatus.TrailingEdge);
            Assert.True(later.Settings.dimmerStatus.LineDimmingCurve);
            Assert.True(dimmer.SetEdgeLeading());
            Assert.True(dimmer.SetDimmingCurveLog());
            Assert.Equal(0x01, bus.Gear.DimmerStatus);
        }

        [Fact]
        public void Mosfet_WithoutDimmerAtTheAddress_FailsAndKeepsTheStatus()
        {
            var du = OpenAdapters(new SimBus());
            var none = new DaliMosfet(du[0], 0x0B);
            Assert.False(none.QueryDimmerStatus());
            Assert.False(none.SetEdgeTrailing());
            Assert.Equal("Неизвестно", none.Settings.dimmerStatus.ToString());
        }

        [Fact]
        public void SendRGBW_PutsTheCoordinatesOnTheBus()
        {
            var du = OpenAdapters(new SimBus());
            Assert.True(DaliCtrlHelper.SendRGBW(du[0], 0x5123, 0x5456, 0x01));
            // Adapter 1 shares the bus, so it sees the 14 frames adapter 0 sent. Bytes 51 23 of
            // 0x5123 and 54 56 of 0x5456 lead each half of seven frames.
            var frames = Collect(du[1], 14).Select(r => r.p_FrameHEX);
            Assert.Equal(new[] { "C351", "A323", "C108", "01E0", "01E0", "C108", "01E2",
                                 "C354", "A356", "C108", "01E1", "01E1", "C108", "01E2" }, frames);
        }
    }
}
