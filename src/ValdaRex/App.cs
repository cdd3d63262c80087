/*
 * Coordinates the DALI-USB adapters for the main form. It builds the adapter list and wires up its
 * events, then runs a long-running polling task that opens adapters and pulls new DALI events from
 * them. Received events go to test1, to the shared DE list (under lock), to the event counter
 * label and, when the adapter has ext_mon set, to the log view. Events can be saved to a file, or
 * imported from one as a background job. f1 must be assigned before init, because init and every
 * handler reach the UI through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DaliCtrlDevices;
using Dali;
using AM;
using ValdaRex.FILE;
using System.Threading.Tasks;
using System.Threading;
using myApp;
using ValdaRex.UI;

namespace ValdaRex
{
    internal static class App
    {
        public static bool GlobalDebug = false;
        //консоль   
        public static AM.Log LOG;
        /// <summary>
        /// Main form. Every UI update goes through this field, so it must be set before init runs.
        /// </summary>
        public static Form1 f1;
        /// <summary>
        /// Set by ClearLog and LogToStat and consumed by the poll loop, so the forced collection
        /// runs on the poll thread instead of the caller's.
        /// </summary>
        private static bool needGC = false;
        public static CancellationToken token;
        internal static Random rnd = new Random();
        internal static bool du_opened=false;
        public static visDaliLog mainDaliLog = null;
        /// <summary>
        /// Enumerated adapters. duSelected indexes into this list, and the poll loop walks it on
        /// every iteration.
        /// </summary>
        static List<DaliUSB> DU = new List<DaliUSB>();
        /// <summary>
        /// Every received or imported event. Additions and clears take a lock on this list because
        /// the poll loop, imports and ClearLog all touch it.
        /// </summary>
        static List<DaliEvent> DE = new List<DaliEvent>();
        /// <summary>
        /// Получить спчиок подключенных устройств Dali-USB
        /// </summary>
        public static void getDevices()
        {
            // Handlers are detached before the old adapters are dropped, so closed instances can
            // no longer raise events into App.
            for (int i = 0; i < DU.Count; i++)
            {
                DU[i].CloseDevice();
                DU[i].DeviceAttached -= DU_DeviceAttached;
                DU[i].DeviceRemoved -= DU_DeviceRemoved;
                DU[i].DataRecieved -= DU_DataRecieved;
                DU[i] = null;
            }
            DU.Clear();
            List<string> devices = DaliUSB.GetConnectedDevices();
            for (int i = 0; i < devices.Count; i++)
            {
                // The enumeration index i is passed to the adapter together with its device path.
                var dua = new DaliUSB(devices[i], i);
                dua.LOG = LOG;
                dua.DeviceAttached += DU_DeviceAttached;
                dua.DeviceRemoved += DU_DeviceRemoved;
                dua.DataRecieved += DU_DataRecieved;
                DU.Add(dua);
            }
        }
        static int duSelected = 0;
        static string duSelectedPath = "";
        /// <summary>
        /// Получить выбранное устройство
        /// </summary>
        /// <returns></returns>
        public static DaliUSB DUselected()
        {
            // Returns null when the stored index is past the end, for example when the list is
            // empty (0 > -1) or when re-enumeration found fewer adapters.
            if (duSelected > DU.Count - 1) { return null; }
            return DU[duSelected];
        }

        /// <summary>
        /// выбрать устройство по пути
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool selectdevicebyPath(string path)
        {
            for (int i = 0; i < DU.Count; i++)
            {
                if (DU[i].DevicePath == path)
                {
                    return selectdevicebyID(i);
                }
            }
            return false;
        }

        /// <summary>
        /// выбрать устройство по индексу
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool selectdevicebyID(int id)
        {
            if (id > DU.Count - 1) { return false; }
            duSelected = id;
            // The path is remembered so that attach and remove handlers can find the same adapter
            // again after its index changes.
            duSelectedPath = DU[duSelected].DevicePath;
            f1.updateDeviceList(DU);
            return true;
        }
        /// <summary>
        /// Инициализация работы сцепки
        /// </summary>
        public static void init()
        {
            // Both logs are created first because LOG is handed to MonFile here and to each
            // adapter in getDevices.
            mainDaliLog= new visDaliLog(f1.listView2);
            LOG =new AM.Log(f1.listView1,null,null);
            MonFile.log = LOG;
            CommandList.Load_from_resource(DaliUsb.Properties.Resources.dali_csv);
            getDevices();
            test1.Init(DU);
            // The loop reads the static token, so cancelling it ends the loop at its next check or
            // wait.
            pollTask = new Task(() => { pollLoop(); }, token, TaskCreationOptions.LongRunning);
            pollTask.Start();
        }
        public static void DeInit()
        {
            foreach (var u in DU)
            {
                u.CloseDevice();
            }

        }
        public static void ClearLog()
        {
            mainDaliLog.Clear();
            // The list is cleared under the same lock used by the receive handler and by imports.
            lock (DE) DE.Clear();
            reset_counters();
            needGC = true;
        }
        public static void LogToStat()
        {
            stat1.clear();
            stat1.Add(DE);
            needGC = true;
        }
        public static void reset_counters()
        {
            // Invoke runs the label update on the UI thread and blocks the caller until it
            // finishes.
            f1.label_logcount.Invoke(new Action(() =>
            {
                f1.label_logcount.Text = DE.Count().ToString();
            }));
            updated_counters();
        }
        static void updated_counters()
        {
        }
        /// <summary>
        /// обработка принятых данных
        /// </summary>

        public static void pollLoop()
        {
            while (!token.IsCancellationRequested)
            {
                int delaytimeout = 50;
                try
                {
                    test1.Process();
                    for (int i = 0; i < DU.Count(); i++)
                    {
                        // Adapters that are not open are retried on every pass, so one that fails
                        // to open is tried again roughly every 50 ms.
                        if (!DU[i].Opened)
                        {
                            if (DU[i].OpenDevice())
                            {
                                f1.updateDeviceList(DU);
                            }
                        }
                        // Any adapter reporting new events shortens the next wait to 5 ms.
                        if (DU[i].CheckNewDaliEvents())
                        {
                            delaytimeout = 5;
                            System.Diagnostics.Debug.WriteLine("NewDaliEvents");
                        }
                    }
                    if (needGC)
                    {
                        // Collect, wait for finalizers, then collect again, so memory held by
                        // finalizable objects is released in the same pass.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        GC.Collect();
                        needGC = false;
                    }
                }
                catch(Exception e)
                {
                    // The exception is logged and the loop continues with its next pass.
                    LOG.log("proc2",e);
                }
                // Sleeps 50 ms when no adapter reported new events, 5 ms after one did, so bursts
                // are drained quickly. Cancelling the token wakes the wait early and ends the loop.
                token.WaitHandle.WaitOne(delaytimeout);
            }

        }
        public static Stat1 stat1 = new Stat1();
        /// <summary>
        /// Writes a header with the event count and one entry for each adapter, then hands DE to
        /// MonFile.save.
        /// </summary>
        public static bool fileSave(string file)
        {
            List<string> fileinfo = new List<string>();
            fileinfo.Add($"Count={DE.Count()}");
            foreach (var u in DU)
            {
                fileinfo.Add($"Device: '{u.ToString()}\r\nPath: '{u.DevicePath}'\r\nDevvals:'{u.devVals}'");
            }

            return MonFile.save(file, DE, fileinfo);

        }
        static BgWork bgwrk = null;
        public static BgWorkStartRsult importFile(string file)
        {
            BgWorkStartRsult rsult = new BgWorkStartRsult();
            // Only one import can run at a time. While the previous job is Busy, the returned
            // result carries no BgWork and started is left unset.
            if (bgwrk != null )
            {
                if (bgwrk.Busy)
                {
                    return rsult;
                }

            }
            bgwrk = new BgWork();
            bgwrk.task = new Task(() => { _importFile(file, bgwrk);  }, bgwrk.cancelToken);
            rsult.BgWork = bgwrk;
            rsult.started = bgwrk.Run(); 

            return rsult;
        }
        static bool _importFile(string file, BgWork bgw)
        {
            bgw.Busy = true;
            bgw.progressVal = 0;
            bgw.progressMax = 0;
            bgw.name = "Импорт из файла";
            bgw.message = "Обработка файла...";
            try
            {
                // Records load into a local list first, so a failed or cancelled load leaves DE
                // unchanged.
                List<DaliEvent> de = new List<DaliEvent>();
                if (!MonFile.load(file, bgw, de))
                {
                    bgw.Busy = false;
                    return false;
                };
                if (bgw.cancelToken.IsCancellationRequested)
                {
                    bgw.Busy = false;
                    return false;
                }
                bgw.message = "Обработка записей...";

                //update failed-ok info
                DaliEvent.processPreviousLinkage(de);

                //add non failed events; DE is shared with the polling loop and ClearLog
                lock (DE) DE.AddRange(de);

                bgw.message = "Импорт записей...";
                bgw.progressMax = de.Count();
                //debug info
                mainDaliLog.Add(new string[] { DateTime.Now.ToString("HH:mm:ss.ff0"), System.IO.Path.GetFileName(file) ?? "", "", "", "", "", "", "Импорт из файла" });
                mainDaliLog.Flush();
                mainDaliLog.beginUpdate();
                for (int i = 0; i < de.Count(); i++)
                {
                    // A cancel here only stops filling the view. DE already holds every loaded
                    // record.
                    if (bgw.cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                    mainDaliLog.Add(de[i]);
                    // Progress and a view flush happen every 10000 records (i = 0, 10000, 20000
                    // …), which keeps UI traffic low on large files.
                    if (i % 10000 == 0)
                    {
                        bgw.progressVal = i;
                        mainDaliLog.Flush();
                    }
                }
                mainDaliLog.endUpdate();

                // Null-conditional access skips the counter update when the form or label is
                // absent.
                f1?.label_logcount?.Invoke(new Action(() =>
                {
                    f1.label_logcount.Text = DE.Count().ToString();
                }));
                bgw.Busy = false;
                return true;
            }
            catch (Exception e)
            {
                LOG.log("_importFile", e);
            }
            // This point is reached only after an exception has been logged.
            bgw.Busy = false;
            return false;
        }
      
        static private void DU_DataRecieved(DaliUSB du,DaliEvent r)
        {
            // Null events are ignored. Otherwise test1 checks each event before it is stored.
            if(r == null) return;
            test1.Check(r);
            lock (DE) DE?.Add(r);
            f1.label_logcount.Invoke(new Action(() => { f1.label_logcount.Text = DE.Count().ToString(); }));
            // Only adapters with ext_mon set mirror their events into the on-screen log, but every
            // event is counted and stored.
            if (du.ext_mon)
            {
                mainDaliLog?.Add(r);
            }

        }


        private static void DU_DeviceRemoved(object sender, EventArgs e)
        {
            // Re-selects by the saved path so the selection follows the same physical adapter. If
            // that path is gone, the previous selection stays.
            if (duSelectedPath != "") { selectdevicebyPath(duSelectedPath); }
            f1.updateDeviceList(DU);
        }

        private static void DU_DeviceAttached(object sender, EventArgs e)
        {
            if (duSelectedPath != "") { selectdevicebyPath(duSelectedPath); }
            f1.updateDeviceList(DU);
        }
        static Task pollTask;

        /// <summary>
        /// Forwards the save-complete notification to the form.
        /// </summary>
        internal static void fileSaveDone()
        {
            f1.fileSaveDone2();
        }
    }


    
}
