// Stand-in for the device: two DALI-USB adapters (USB HID, vendor 0x17B5, product 0x0020) on one
// simulated DALI bus with one DT4 (phase-cut dimmer) control gear at short address 0. It speaks
// the adapter report protocol of shared/design.md; every report is computed from what was sent:
// the frame ids, the times on the bus clock, the timing lengths from the frame's bits and the
// gear's answers from its state. Program.Main hands it to DaliUSB in place of the USB devices.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using HidLibrary;

namespace DaliBusStandIn
{
    public class SimBus : IHidEnumerator
    {
        public const int VendorId = 0x17B5, ProductId = 0x0020;
        const int HalfBitUs = 417, StopBitsUs = 4 * HalfBitUs;
        const int SettlingUs = 13500, AnswerDelayUs = 5000, AnswerWindowUs = 12500;
        public readonly List<SimAdapter> Adapters = new List<SimAdapter>();
        public readonly SimGear Gear = new SimGear(0);
        readonly Stopwatch clock = Stopwatch.StartNew();
        long lastEndUs = -1;
        int frameId = 0;

        public SimBus()
        {
            for (int i = 0; i < 2; i++) Adapters.Add(new SimAdapter(this, "sim-dali-usb-" + i));
        }

        public bool IsConnected(string devicePath) => Adapters.Any(a => a.DevicePath == devicePath && a.IsConnected);
        public IHidDevice GetDevice(string devicePath) => Adapters.FirstOrDefault(a => a.DevicePath == devicePath);
        public IEnumerable<IHidDevice> Enumerate() => Adapters.Where(a => a.IsConnected).ToList();
        public IEnumerable<IHidDevice> Enumerate(string devicePath) => Adapters.Where(a => a.DevicePath == devicePath).ToList();
        public IEnumerable<IHidDevice> Enumerate(int vendorId, params int[] productIds)
        {
            if (vendorId != VendorId || (productIds.Length > 0 && !productIds.Contains(ProductId))) return new IHidDevice[0];
            return Enumerate();
        }
        public IEnumerable<IHidDevice> Enumerate(int vendorId) => Enumerate(vendorId, new int[0]);

        /// <summary>An output report: [1]=0x12, [2]=sequence, [3]=flags, [4]=size code, [6..8]=frame, [9]=data.</summary>
        internal void Transmit(SimAdapter sender, byte[] r)
        {
            if (r.Length < 10 || r[1] != 0x12) return;
            lock (this)
            {
                if ((r[3] & 0x10) != 0) Forward(sender, r[2], 3, new byte[] { 0, 0xA3, r[9] }, false);
                Forward(sender, r[2], r[4], new byte[] { r[6], r[7], r[8] }, (r[3] & 0x20) != 0);
            }
        }

        void Forward(SimAdapter sender, byte seq, int sizeCode, byte[] f, bool twice)
        {
            int bits;
            byte type;
            switch (sizeCode)
            {
                case 3: bits = 16; type = 0x73; break;
                case 6: bits = 24; type = 0x76; break;
                case 4: bits = 25; type = 0x74; break;
                case 2: bits = 8; type = 0x72; break;
                default: return;
            }
            for (int n = 0; n < (twice ? 2 : 1); n++) OnBus(sender, seq, type, f, bits, SettlingUs);
            if (bits != 16) return;
            int? answer = Gear.Receive(f[1], f[2], twice);
            if (answer != null)
            {
                OnBus(sender, seq, 0x72, new byte[] { 0, 0, (byte)answer }, 8, AnswerDelayUs);
            }
            else
            {
                sender.Push(Report(0x12, 0x71, f, AnswerWindowUs / 100, seq, 0));
            }
        }

        /// <summary>One frame on the bus: each open adapter gets its timing report, then the frame.</summary>
        void OnBus(SimAdapter sender, byte seq, byte type, byte[] f, int bits, int gapUs)
        {
            long now = clock.ElapsedTicks * 1000000 / Stopwatch.Frequency;
            long start = lastEndUs < 0 ? now : Math.Max(now, lastEndUs + gapUs);
            int time = lastEndUs < 0 ? 65535 : (int)Math.Min(65535, (start - lastEndUs) / 100);
            byte[] levels = Levels(f, bits);
            lastEndUs = start + levels.Sum(l => l * 4) + StopBitsUs;
            frameId = (frameId + 1) & 0xFFFF;
            var timing = new byte[64];
            timing[0] = 0x21;
            timing[1] = (byte)frameId;
            timing[2] = (byte)(frameId >> 8);
            timing[3] = (byte)levels.Length;
            Array.Copy(levels, 0, timing, 4, levels.Length);
            foreach (var a in Adapters)
            {
                a.Push(timing);
                a.Push(Report(a == sender ? (byte)0x12 : (byte)0x11, type, f, time, a == sender ? seq : (byte)0, frameId));
            }
        }

        static byte[] Report(byte src, byte type, byte[] f, int time, byte seq, int id)
        {
            var d = new byte[64];
            d[0] = src;
            d[1] = type;
            Array.Copy(f, 0, d, 3, 3);
            d[6] = (byte)(time >> 8);
            d[7] = (byte)time;
            d[8] = seq;
            d[12] = (byte)id;
            d[13] = (byte)(id >> 8);
            return d;
        }

        /// <summary>
        /// Manchester levels of start bit and frame bits (a one is low then high), merged into runs
        /// of one or two half bits, each in units of 4 us. The last high run joins the idle bus.
        /// </summary>
        static byte[] Levels(byte[] f, int bits)
        {
            long value = (f[0] << 16) | (f[1] << 8) | f[2];
            var halves = new List<bool> { false, true };
            for (int i = bits - 1; i >= 0; i--)
            {
                bool one = ((value >> i) & 1) != 0;
                halves.Add(!one);
                halves.Add(one);
            }
            var runs = new List<byte>();
            for (int k = 0; k < halves.Count;)
            {
                int len = 1;
                while (k + len < halves.Count && halves[k + len] == halves[k]) len++;
                if (halves[k] && k + len == halves.Count) break;
                runs.Add((byte)(len * HalfBitUs / 4));
                k += len;
            }
            return runs.ToArray();
        }
    }

    public class SimAdapter : IHidDevice
    {
        readonly SimBus bus;
        BlockingCollection<byte[]> input = new BlockingCollection<byte[]>();
        CancellationTokenSource session = new CancellationTokenSource();
        public event InsertedEventHandler Inserted;
        public event RemovedEventHandler Removed;
        public bool IsOpen { get; private set; }
        public bool IsConnected { get; private set; } = true;
        public string DevicePath { get; }
        public HidDeviceAttributes Attributes { get; } = new HidDeviceAttributes { VendorId = SimBus.VendorId, ProductId = SimBus.ProductId, Version = 0x0100 };

        public SimAdapter(SimBus bus, string path)
        {
            this.bus = bus;
            DevicePath = path;
        }

        public void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode)
        {
            if (!IsConnected || IsOpen) return;
            session = new CancellationTokenSource();
            input = new BlockingCollection<byte[]>();
            IsOpen = true;
        }

        public void CloseDevice()
        {
            IsOpen = false;
            session.Cancel();
        }

        public void ReadReport(ReadReportCallback callback)
        {
            var q = input;
            var token = session.Token;
            // A thread of its own: a read may wait long, and must not hold up the thread pool.
            Task.Factory.StartNew(() =>
            {
                byte[] data = null;
                try { data = q.Take(token); } catch (OperationCanceledException) { }
                var status = data != null ? HidDeviceData.ReadStatus.Success
                    : IsConnected ? HidDeviceData.ReadStatus.NoDataRead : HidDeviceData.ReadStatus.NotConnected;
                callback(new HidReport(0, data ?? new byte[0], status));
            }, TaskCreationOptions.LongRunning);
        }

        public bool Write(byte[] data)
        {
            if (!IsOpen) return false;
            bus.Transmit(this, data);
            return true;
        }

        internal void Push(byte[] data)
        {
            if (IsOpen) input.Add(data);
        }

        /// <summary>Pulls the adapter's plug: it closes and raises Removed.</summary>
        public void Unplug()
        {
            IsConnected = false;
            CloseDevice();
            Removed?.Invoke();
        }

        public void Plug()
        {
            IsConnected = true;
            Inserted?.Invoke();
        }

        public void Dispose() => CloseDevice();
    }

    /// <summary>DT4 control gear: keeps DTR0, its level, the device type enabled for the next command and its dimmer status.</summary>
    public class SimGear
    {
        public readonly int ShortAddress;
        public byte Dtr0, Level = 254;
        /// <summary>Bit 0 leading edge, bit 1 trailing edge, bit 4 linear (non-logarithmic) curve.</summary>
        public byte DimmerStatus = 0x01;
        int enabledType = -1;

        public SimGear(int shortAddress) { ShortAddress = shortAddress; }

        /// <summary>One forward frame (both copies of one sent twice); the answer byte or null.</summary>
        public int? Receive(byte a, byte c, bool twice)
        {
            int dt = enabledType;
            enabledType = -1;
            if (a == 0xC1) { enabledType = c; return null; }
            if (a == 0xA3) { Dtr0 = c; return null; }
            if (!((a < 0x80 && a >> 1 == ShortAddress) || a >= 0xFE)) return null;
            if ((a & 1) == 0)
            {
                if (c != 0xFF) Level = c;
                return null;
            }
            switch (c)
            {
                case 0x00: Level = 0; return null;
                case 0x05: Level = 254; return null;
                case 0x90: return Level > 0 ? 0x04 : 0x00;
                case 0x91: return 0xFF;
                case 0x98: return Dtr0;
                case 0x99: return 4;
                case 0xA0: return Level;
            }
            if (dt == 4 && c == 0xEF) return DimmerStatus;
            if (dt == 4 && c == 0xE1 && twice)
            {
                if (Dtr0 == 0x00) DimmerStatus &= 0xEF;
                if (Dtr0 == 0x01) DimmerStatus |= 0x10;
                if (Dtr0 == 0x80) DimmerStatus = (byte)((DimmerStatus & 0xFC) | 0x01);
                if (Dtr0 == 0xC0) DimmerStatus = (byte)((DimmerStatus & 0xFC) | 0x02);
            }
            return null;
        }
    }
}
