// Stand-in for the outside HidLibrary package (not served by the package registry): only the
// HidLibrary types that src/HidLibrary names, with only the members DaliUSB calls. The real
// library reads and writes USB HID devices; here the devices come from the IHidEnumerator that
// Program.Main hands to DaliUSB (stubs/DaliBusStandIn.cs).
using System;

namespace HidLibrary
{
    public interface IHidDevice : IDisposable
    {
        event InsertedEventHandler Inserted;
        event RemovedEventHandler Removed;
        bool IsOpen { get; }
        bool IsConnected { get; }
        string DevicePath { get; }
        HidDeviceAttributes Attributes { get; }
        void OpenDevice(DeviceMode readMode, DeviceMode writeMode, ShareMode shareMode);
        void CloseDevice();
        /// <summary>Waits for the next input report and hands it to the callback on another thread.</summary>
        void ReadReport(ReadReportCallback callback);
        bool Write(byte[] data);
    }

    public class HidDeviceAttributes
    {
        public int VendorId;
        public int ProductId;
        public int Version;
    }

    public class HidDeviceData
    {
        public enum ReadStatus { Success, WaitTimedOut, WaitFail, NoDataRead, ReadError, NotConnected }
    }

    public class HidReport
    {
        public byte ReportId;
        /// <summary>The report's bytes after the report id.</summary>
        public byte[] Data;
        public HidDeviceData.ReadStatus ReadStatus;

        public HidReport(byte reportId, byte[] data, HidDeviceData.ReadStatus status)
        {
            ReportId = reportId;
            Data = data;
            ReadStatus = status;
        }
    }
}
