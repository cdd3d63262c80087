/*
 * Declares parameterless insert and remove notification delegates and the interface for finding
 * HID devices by path or by vendor and product IDs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using HidLibrary;



namespace HidLibrary
{
    public delegate void InsertedEventHandler();
    public delegate void RemovedEventHandler();

    public interface IHidEnumerator
    {
        bool IsConnected(string devicePath);
        IHidDevice GetDevice(string devicePath);
        IEnumerable<IHidDevice> Enumerate();
        IEnumerable<IHidDevice> Enumerate(string devicePath);
        /// <summary>
        /// params lets callers pass any number of product IDs, even none.
        /// </summary>
        IEnumerable<IHidDevice> Enumerate(int vendorId, params int[] productIds);
        IEnumerable<IHidDevice> Enumerate(int vendorId);
    }
}
