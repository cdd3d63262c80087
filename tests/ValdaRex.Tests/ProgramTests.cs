using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DaliCtrlDevices;
using Xunit;
using static ValdaRex.Tests.TheProgram;

namespace ValdaRex.Tests
{
    /// <summary>The main window's jobs, on the started program and the stand-in bus.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Copies the rows on the UI thread, so callers can inspect them from the test thread after
        /// the list has changed again.
        /// </summary>
        static ListViewItem[] Rows(ListView list) => OnUi(() => list.Items.Cast<ListViewItem>().ToArray());
        static string Count() => OnUi(() => App.f1.label_logcount.Text);

        /// <summary>
        /// Borrows the program's own DaliUSB object by selecting it by id. It then selects id 0
        /// again, so tests never leave another adapter selected.
        /// </summary>
        static DaliUSB Adapter(int id)
        {
            App.selectdevicebyID(id);
            var du = App.DUselected();
            App.selectdevicebyID(0);
            return du;
        }

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. It waits until
        /// both adapters show "открыт" again, for example after the unplug test. It then pauses 300
        /// ms and clears the log, so each test's event count starts from "0".
        /// </summary>
        public ProgramTests()
        {
            WaitFor(() => Rows(App.f1.listView_devices).Count(i => i.SubItems[1].Text == "открыт") == 2);
            System.Threading.Thread.Sleep(300);
            OnUi(() => App.ClearLog());
        }

        [Fact]
        public void Start_OpensBothAdaptersWithNoErrorInTheAppLog()
        {
            Assert.Equal(new[] { "DALI-USB [0]", "DALI-USB [1]" }, Rows(App.f1.listView_devices).Select(i => i.Text));
            Assert.Equal(new[] { "DALI-USB [0]", "DALI-USB [1]" }, StartLog.Select(i => i.SubItems[1].Text));
            Assert.DoesNotContain(StartLog, i => i.ForeColor == Color.Red);
        }

        [Fact]
        public void TickedAdapter_ShowsDecodedFrames_AndEveryEventIsCounted_UntilClear()
        {
            // Ticking adapter 1's row puts its frames into listView2. The event count covers
            // events from every adapter.
            OnUi(() => App.f1.listView_devices.Items[1].Checked = true);
            Adapter(0).SendFrame(new byte[] { 0x01, 0x90 }, false);
            // One sent frame must raise the count to 4, while listView2 holds only the 2 rows from
            // adapter 1.
            WaitFor(() => Count() == "4");
            WaitFor(() => Rows(App.f1.listView2).Length == 2);
            var rows = Rows(App.f1.listView2);
            // The adapter is unticked before any assertion runs, so a failing check does not leave
            // frames flowing into listView2 for later tests.
            OnUi(() => App.f1.listView_devices.Items[1].Checked = false);
            Assert.All(rows, r => Assert.StartsWith("[1]:BUS:", r.SubItems[1].Text));
            // The columns from index 4 on hold the frame in hex, its kind, the address and the
            // command name.
            Assert.Equal(new[] { "0190", "QUERY", "A0", "QUERY_STATUS" }, rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(4).Select(s => s.Text));
            Assert.Equal("0x04", rows[1].SubItems[7].Text);
            Assert.Equal(DaliEvent.getColorByPW(0), rows[0].BackColor);

            OnUi(() => App.ClearLog());
            Assert.Equal("0", Count());
            WaitFor(() => Rows(App.f1.listView2).Length == 0);
        }

        [Fact]
        public void RemovedAdapter_IsReopenedByThePollingLoopWhenPluggedAgain()
        {
            var sim = Bus.Adapters[1];
            sim.Unplug();
            WaitFor(() => Rows(App.f1.listView_devices)[1].SubItems[1].Text == "закрыт");
            sim.Plug();
            WaitFor(() => Rows(App.f1.listView_devices)[1].SubItems[1].Text == "открыт");
            Adapter(0).SendFrame(new byte[] { 0xFF, 0x05 }, false);
            // A frame sent after replugging must be counted again, which shows that the reopened
            // adapter feeds the log.
            WaitFor(() => Count() == "3");
        }

        [Fact]
        public void BusTest_CountsTheEchoesOfAdapter1_AndSendsTheChosenMode()
        {
            var sent = new List<string>();
            var du0 = Adapter(0);
            // Only 24-bit frames are kept. The handler can run on another thread than the test, so
            // the list is locked.
            System.Action<DaliUSB, DaliEvent> add = (d, r) => { if (r.FrameLen == 24) lock (sent) sent.Add(r.p_FrameHEX); };
            du0.DataRecieved += add;
            OnUi(() => App.f1.textBox_testres.Text = "");
            test1.Run(1);
            // Waits until the test result box reads 3 or more before calling Run(1) a second time.
            WaitFor(() => int.TryParse(OnUi(() => App.f1.textBox_testres.Text), out var n) && n >= 3);
            test1.Run(1);
            du0.DataRecieved -= add;
            // The first three distinct 24-bit frames must count up from 000000.
            lock (sent) Assert.Equal(new[] { "000000", "000001", "000002" }, sent.Distinct().Take(3));
        }

        [Fact]
        public void SavedLog_ImportsBackTheSameEvents_AnswersLinkedToTheirCommands()
        {
            var live = new List<string>();
            // Records each event's full string in arrival order from both adapters. The imported
            // rows are later compared to this list.
            System.Action<DaliUSB, DaliEvent> add = (d, r) => { lock (live) live.Add(r.p_FullString); };
            var du = new[] { Adapter(0), Adapter(1) };
            foreach (var d in du) d.DataRecieved += add;
            // Query returns the answer byte, 0x04 here, on adapter 0.
            Assert.Equal((byte?)0x04, du[0].Query(new byte[] { 0x01, 0x90 }));
            WaitFor(() => Count() == "4");
            foreach (var d in du) d.DataRecieved -= add;
            var file = Path.GetTempFileName();
            Assert.True(App.fileSave(file));
            OnUi(() => App.ClearLog());

            var job = App.importFile(file);
            Assert.True(job.started);
            // Import runs as background work. Its results are checked only once BgWork is no
            // longer busy.
            WaitFor(() => !job.BgWork.Busy);
            Assert.Equal("4", Count());
            WaitFor(() => Rows(App.f1.listView2).Length == 5);
            // Of the 5 imported rows, only those tagged with a DaliEvent are compared. They must
            // match the live events in order.
            Assert.Equal(live, Rows(App.f1.listView2).Select(i => (i.Tag as DaliEvent)?.p_FullString).Where(s => s != null));
            App.LogToStat();
            // LogToStat files the imported events into stat1. The answer key names its
            // QUERY_STATUS command, so answers must still be linked to their commands after a save
            // and import.
            Assert.Equal(2, App.stat1.dat["A0"].Instances["Ответ на QUERY_STATUS (0190): 0x04"].Count);
        }

        [Fact]
        public void Log_StopsOnCancel_ShowsRowsQueuedBeforeItsWindow_AndClearsWithoutAList()
        {
            // With the token already cancelled, flushLoop must return. The 5 s wait turns a hang
            // into a failed assertion.
            var stopped = new AM.Log { token = new CancellationToken(true) };
            Assert.True(Task.Run(stopped.flushLoop).Wait(5000));

            var list = OnUi(() => new AM_WFCTRL.ListViewNF());
            var log = OnUi(() => new AM.Log(list));
            // The row is logged before the list has a window handle.
            log.log("src", "before the window");
            Thread.Sleep(300);
            // Reading Handle on the UI thread creates the window. The queued row must then appear
            // in the list.
            OnUi(() => list.Handle);
            WaitFor(() => OnUi(() => list.Items.Count) == 1);

            var listless = new AM.Log();
            listless.log("src", "kept");
            // A log with no list must still empty its logs collection when cleared.
            listless.log_clear();
            Assert.Empty(listless.logs);
        }

        [Fact]
        public void ImportOfAFileThatIsNoSavedLog_SaysItFailedAndAddsNothing()
        {
            var file = Path.GetTempFileName();
            // The file has a plausible first line, but the rest is not a saved log.
            File.WriteAllText(file, "Count=1\r\nnot a log");
            var job = App.importFile(file);
            WaitFor(() => !job.BgWork.Busy);
            Assert.StartsWith("Ошибка", job.BgWork.message);
            Assert.Equal("0", Count());
            // A failed import must add no events and must write a red row from "MonFile.load" into
            // the app log.
            WaitFor(() => Rows(App.f1.listView1).Any(i => i.ForeColor == Color.Red && i.SubItems[1].Text == "MonFile.load"));
        }
    }
}
