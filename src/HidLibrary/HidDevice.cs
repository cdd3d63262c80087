/*
 * Declares the completion callbacks and the open-mode and sharing enums for the HID library.
 */
using System;
using System.Windows.Forms;


namespace HidLibrary
{
    public delegate void ReadReportCallback(HidReport report);
    public delegate void ReadCallback(HidDeviceData data);
    public delegate void WriteCallback(bool success);
    public enum DeviceMode
    {
        NonOverlapped,
        Overlapped,
    }

    /// <summary>
    /// Flags combine: ShareRead | ShareWrite is 3, Exclusive 0.
    /// </summary>
    [Flags]
    public enum ShareMode
    {
        Exclusive = 0x0,
        ShareRead = 0x1,
        ShareWrite = 0x2,
    }

    
}
