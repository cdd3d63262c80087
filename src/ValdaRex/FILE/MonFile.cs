/*
 * Writes captured DALI events to a file and reads them back. save writes a UTF-8 header
 * (signature, the caller's info lines joined by CRLF, then the data marker) followed by each
 * event's serialized bytes. load checks the signature, finds the first data marker and requires
 * whole 33-byte records after it. It then rebuilds events one by one, reporting progress and
 * honouring cancellation through a BgWork. Any failure is logged when a log is set, and the method
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DaliCtrlDevices;
using myApp;

namespace ValdaRex.FILE
{
    /// <summary>
    /// A saved bus log: a text header (the signature line, the header lines, the data line), then
    /// every event's Serialized() record, one after another.
    /// </summary>
    public static class MonFile
    {
        /// <summary>
        /// May be null; errors then go unlogged, but both methods still return false.
        /// </summary>
        public static AM.Log log;
        const string Signature = "DALI-USB MONITOR LOG\r\n";
        const string DataLine = "\r\n#DATA\r\n";
        /// <summary>
        /// load cuts the data into records of exactly this length and rejects any remainder.
        /// </summary>
        const int RecordSize = 33;

        public static bool save(string file, List<DaliEvent> events, List<string> fileinfo)
        {
            try
            {
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    // Info lines must not contain the data marker text, because load takes its
                    // first occurrence as the start of the records.
                    var header = Encoding.UTF8.GetBytes(Signature + string.Join("\r\n", fileinfo) + DataLine);
                    stream.Write(header, 0, header.Length);
                    // Events arrive while saving; only those present at the start are written.
                    int count = events.Count;
                    for (int i = 0; i < count; i++)
                    {
                        var record = events[i].Serialized();
                        // A null record is skipped, so the file can hold fewer records than count.
                        if (record != null) stream.Write(record, 0, record.Length);
                    }
                }
                // This runs only after the stream is closed; an exception before this point skips
                // it.
                App.fileSaveDone();
                return true;
            }
            catch (Exception e)
            {
                log?.log("MonFile.save", e);
            }
            return false;
        }

        public static bool load(string file, BgWork bgw, List<DaliEvent> list)
        {
            try
            {
                var bytes = File.ReadAllBytes(file);
                var signature = Encoding.UTF8.GetBytes(Signature);
                // The whole file is searched and the first match is used, so a marker inside the
                // header text would be taken.
                int data = IndexOf(bytes, Encoding.UTF8.GetBytes(DataLine));
                if (bytes.Length < signature.Length || !signature.SequenceEqual(bytes.Take(signature.Length)) || data < 0)
                {
                    return Fail(bgw, "файл не является сохранённым журналом", file);
                }
                // DataLine is ASCII, so its char length equals its UTF-8 byte length, and data now
                // points at the first record byte.
                data += DataLine.Length;
                // Example: 9 bytes after the marker leave 9 over and the file is rejected. Zero
                // bytes pass and load no events.
                if ((bytes.Length - data) % RecordSize != 0)
                {
                    return Fail(bgw, "файл повреждён", file);
                }
                bgw.progressMax = (bytes.Length - data) / RecordSize;
                bgw.progressVal = 0;
                for (int pos = data; pos < bytes.Length; pos += RecordSize)
                {
                    // Events added before a cancel or a bad record stay in the list.
                    if (bgw.cancelToken.IsCancellationRequested)
                    {
                        bgw.message = "Импорт отменён";
                        return false;
                    }
                    var record = new byte[RecordSize];
                    Array.Copy(bytes, pos, record, 0, RecordSize);
                    var r = DaliEvent.FromSerialized(record);
                    if (r == null) return Fail(bgw, "файл повреждён", file);
                    list.Add(r);
                    bgw.progressVal++;
                }
                return true;
            }
            catch (Exception e)
            {
                log?.log("MonFile.load", e);
                bgw.message = "Ошибка: " + e.Message;
            }
            return false;
        }

        static bool Fail(BgWork bgw, string message, string file)
        {
            log?.log("MonFile.load", message + ": " + file, 1);
            bgw.message = "Ошибка: " + message;
            return false;
        }

        static int IndexOf(byte[] bytes, byte[] part)
        {
            for (int i = 0; i + part.Length <= bytes.Length; i++)
            {
                int k = 0;
                while (k < part.Length && bytes[i + k] == part[k]) k++;
                if (k == part.Length) return i;
            }
            return -1;
        }
    }
}
