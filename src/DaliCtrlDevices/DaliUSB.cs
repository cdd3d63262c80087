using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HidLibrary;

namespace DaliCtrlDevices
{
    /// <summary>
    /// One DALI-USB adapter. Reports are read on the HID read callback and queued; the polling loop
    /// turns them into DaliEvents with CheckNewDaliEvents.
    /// </summary>
    public class DaliUSB
    {
        public const int VendorId = 0x17B5;
        public const int ProductId = 0x0020;
        /// <summary>Where the adapters are found; set once at start.</summary>
        public static IHidEnumerator Enumerator;

        public AM.Log LOG;
        public event EventHandler DeviceAttached;
        public event EventHandler DeviceRemoved;
        public event Action<DaliUSB, DaliEvent> DataRecieved;
        /// <summary>The adapter's events are shown in the live view.</summary>
        public bool ext_mon = false;
        public string devVals = "";

        readonly IHidDevice device;
        readonly int index;
        readonly ConcurrentQueue<byte[]> reports = new ConcurrentQueue<byte[]>();
        DaliEvent previous;
        FrameDetailedInfo lastfdi;
        byte sequence = 0;
        readonly object queryLock = new object();
        int querySequence = -1;
        byte[] queryReply;
        readonly ManualResetEventSlim queryDone = new ManualResetEventSlim(false);

        public static List<string> GetConnectedDevices()
        {
            if (Enumerator == null) return new List<string>();
            return Enumerator.Enumerate(VendorId, ProductId).Select(d => d.DevicePath).ToList();
        }

        public DaliUSB(string path, int index)
        {
            this.index = index;
            DevicePath = path;
            device = Enumerator.GetDevice(path);
            device.Inserted += () => DeviceAttached?.Invoke(this, EventArgs.Empty);
            device.Removed += () =>
            {
                Opened = false;
                DeviceRemoved?.Invoke(this, EventArgs.Empty);
            };
        }

        public string DevicePath { get; }
        public bool Opened { get; private set; }
        public bool Attached => device.IsConnected;

        public bool OpenDevice()
        {
            if (!device.IsConnected) return false;
            device.OpenDevice(DeviceMode.Overlapped, DeviceMode.Overlapped, ShareMode.ShareRead | ShareMode.ShareWrite);
            Opened = device.IsOpen;
            if (!Opened) return false;
            var a = device.Attributes;
            devVals = $"VID=0x{a.VendorId:X4} PID=0x{a.ProductId:X4} VER=0x{a.Version:X4}";
            LOG?.log(ToString(), "Устройство открыто: " + DevicePath, 4);
            device.ReadReport(OnReport);
            return true;
        }

        public void CloseDevice()
        {
            Opened = false;
            device.CloseDevice();
        }

        void OnReport(HidReport report)
        {
            if (report.ReadStatus != HidDeviceData.ReadStatus.Success)
            {
                if (!device.IsConnected) Opened = false;
                return;
            }
            var data = report.Data;
            reports.Enqueue(data);
            // The answer (0x72) or no answer (0x71) to this adapter's own query ends the wait.
            if (data.Length > 8 && data[0] == 0x12 && (data[1] == 0x72 || data[1] == 0x71) && data[8] == querySequence)
            {
                queryReply = data;
                queryDone.Set();
            }
            if (Opened) device.ReadReport(OnReport);
        }

        /// <summary>Turns the reports read since the last call into events; true when there were any.</summary>
        public bool CheckNewDaliEvents()
        {
            bool any = false;
            while (reports.TryDequeue(out var data))
            {
                if (data[0] == 0x21)
                {
                    lastfdi = new FrameDetailedInfo(data);
                    continue;
                }
                var r = DaliEvent.FromReport(index, data, previous, lastfdi);
                if (r == null) continue;
                previous = r;
                any = true;
                DataRecieved?.Invoke(this, r);
            }
            return any;
        }

        public bool SendReport(byte[] report)
        {
            if (!Opened) return false;
            return device.Write(report);
        }

        public bool SendFrame(byte[] frame, bool twice)
        {
            return SendReport(NewTask(frame, twice).toDaliUsbReport());
        }

        DaliTask NewTask(byte[] frame, bool twice)
        {
            return new DaliTask(frame[0], frame[1], twice) { ReqNumber = ++sequence };
        }

        /// <summary>
        /// Sends a query frame and waits for its answer, read on the HID read callback. The answer
        /// byte, or null when the gear did not answer or the adapter did not reply in time.
        /// </summary>
        public byte? Query(byte[] frame, int timeoutMs = 1000)
        {
            lock (queryLock)
            {
                var task = NewTask(frame, false);
                queryReply = null;
                queryDone.Reset();
                querySequence = task.ReqNumber;
                bool sent = SendReport(task.toDaliUsbReport()) && queryDone.Wait(timeoutMs);
                querySequence = -1;
                if (!sent || queryReply[1] != 0x72) return null;
                return queryReply[5];
            }
        }

        public override string ToString()
        {
            return $"DALI-USB [{index}]";
        }
    }
}
