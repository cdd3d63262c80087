using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DaliBusStandIn;
using DaliCtrlDevices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValdaRex.Tests
{
    /// <summary>The program started once, as Program.Main starts it, on a UI thread of its own.</summary>
    static class TheProgram
    {
        public static readonly SimBus Bus = new SimBus();
        /// <summary>The app log as it stands once the program has started.</summary>
        public static readonly ListViewItem[] StartLog;

        static TheProgram()
        {
            var shown = new ManualResetEventSlim();
            DaliUSB.Enumerator = Bus;
            // The form runs its own message loop on this thread. As a background thread, it does
            // not keep the test host alive after the run.
            var ui = new Thread(() =>
            {
                App.f1 = new Form1();
                App.f1.Shown += (s, e) => shown.Set();
                Application.Run(App.f1);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits up to 30 s for the window to be shown. The WaitFor calls below then time out
            // after their own 10 s.
            shown.Wait(30000);
            WaitFor(() => OnUi(() => App.f1.listView_devices.Items.Cast<ListViewItem>().Count(i => i.SubItems[1].Text == "открыт")) == 2);
            WaitFor(() => OnUi(() => App.f1.listView1.Items.Count) >= 2);
            StartLog = OnUi(() => App.f1.listView1.Items.Cast<ListViewItem>().ToArray());
        }

        /// <summary>
        /// Control.Invoke runs the function on the UI thread and blocks until it returns.
        /// Exceptions from the function reach the caller.
        /// </summary>
        public static T OnUi<T>(Func<T> f) => (T)App.f1.Invoke(f);
        public static void OnUi(Action f) => App.f1.Invoke(f);

        /// <summary>
        /// Polls every 20 ms and throws TimeoutException once more than ms milliseconds have passed
        /// without the condition holding.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException();
                Thread.Sleep(20);
            }
        }

        /// <summary>Adapters on a bus of their own, opened.</summary>
        public static DaliUSB[] OpenAdapters(SimBus bus)
        {
            // The enumerator is swapped only for the search and then restored. If none was set,
            // the private bus stays in place.
            var previous = DaliUSB.Enumerator;
            DaliUSB.Enumerator = bus;
            var du = DaliUSB.GetConnectedDevices().Select((path, i) => new DaliUSB(path, i)).ToArray();
            DaliUSB.Enumerator = previous ?? bus;
            foreach (var d in du) Assert.True(d.OpenDevice());
            return du;
        }

        /// <summary>The adapter's next events, as its polling turns them out.</summary>
        public static System.Collections.Generic.List<DaliEvent> Collect(DaliUSB du, int count)
        {
            var list = new System.Collections.Generic.List<DaliEvent>();
            Action<DaliUSB, DaliEvent> add = (d, r) => list.Add(r);
            du.DataRecieved += add;
            // Each poll calls CheckNewDaliEvents itself rather than relying on the program's
            // polling. The list can end up with more than count events.
            WaitFor(() => { du.CheckNewDaliEvents(); return list.Count >= count; });
            du.DataRecieved -= add;
            return list;
        }

        /// <summary>An adapter's input report: source, type, frame bytes [4],[5], time in 0.1 ms, frame id.</summary>
        public static byte[] Report(byte src, byte type, byte a, byte b, int time, int id)
        {
            var d = new byte[64];
            d[0] = src;
            d[1] = type;
            d[4] = a;
            d[5] = b;
            // Time is stored high byte first and the id low byte first. For example, time 200
            // gives d[6]=0x00 and d[7]=0xC8, and id 3 gives d[12]=3 and d[13]=0.
            d[6] = (byte)(time >> 8);
            d[7] = (byte)time;
            d[12] = (byte)id;
            d[13] = (byte)(id >> 8);
            return d;
        }
    }
}
