/*
 * Feeds Stat1 a command, its answer and two bad frames built from raw reports, and checks the name
 * each one is filed under. A bad frame counts as an answer only when it falls inside the answer
 * window after the command.
 */
using System.Collections.Generic;
using DaliCtrlDevices;
using Xunit;
using static ValdaRex.Tests.TheProgram;

namespace ValdaRex.Tests
{
    public class StatTests
    {
        [Fact]
        public void Stat1_FilesSendsAnswersAndBadFrames_ByTheAnswerWindow()
        {
            // The command list must be loaded before FromReport, so that 0x0190 decodes to
            // QUERY_STATUS.
            Dali.CommandList.Load_from_resource(DaliUsb.Properties.Resources.dali_csv);
            var send = DaliEvent.FromReport(0, Report(0x12, 0x73, 0x01, 0x90, 65535, 1));
            var answer = DaliEvent.FromReport(0, Report(0x12, 0x72, 0, 0x04, 50, 2), send);
            // Passing send links each later event to the command. With the time in 0.1 ms units,
            // 50 is 5 ms and 200 is 20 ms after it.
            var badInWindow = DaliEvent.FromReport(0, Report(0x11, 0x77, 0, 3, 50, 3), send);
            var badPastWindow = DaliEvent.FromReport(0, Report(0x11, 0x77, 0, 3, 200, 4), send);
            var stat = new Stat1();
            stat.Add(new List<DaliEvent> { send, answer, badInWindow, badPastWindow });

            Assert.Equal(1, stat.dat[" Host QUERY"].Instances["A0 QUERY_STATUS (0x0190)"].Count);
            Assert.Equal(1, stat.dat["A0"].Instances["Ответ на QUERY_STATUS (0190): 0x04"].Count);
            // The bad frame at 5 ms is filed as a marked answer, while the one at 20 ms counts as
            // a plain bus BAD FRAME. The window therefore ends somewhere between 5 ms and 20 ms.
            Assert.Equal(1, stat.dat["A0"].Instances["Ответ~ на QUERY_STATUS (0190): BAD FRAME"].Count);
            Assert.Equal(1, stat.dat["BUS"].Instances["BAD FRAME"].Count);
            Assert.Equal(4, stat.dat["BUS"].max_pw);
        }
    }
}
