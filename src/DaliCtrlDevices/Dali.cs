/*
 * Decodes 14-byte status reports from a DALI USB interface into DaliEvent records and builds the
 * 12-byte task reports that DaliTask sends back to it. A report enters through FromReport, or
 * through FromSerialized when read from a 33-byte stored record, and parseRaw sets its source,
 * type, frame length and frame bytes. prepareData then turns those fields into the display strings
 * and the quality colour, using any matching FrameDetailedInfo. processPreviousLinkage can later
 * chain loaded events per device, and Serialized writes an event back out in the same layout
 * FromSerialized reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Collections;

namespace DaliCtrlDevices
{
    /// <summary>
    /// One decoded bus or host event; the raw fields are filled by parseRaw and the p_ strings only
    /// after prepareData has run.
    /// </summary>
    public class DaliEvent
    {
        /// <summary>
        /// Sequence number taken from responce_id for live reports, or restored from a stored
        /// record.
        /// </summary>
        public ulong id;
        public int devid = -1; // DEVID
        public DateTime timeStamp = DateTime.MinValue;
        /// <summary>
        /// Earlier event of the same device, set by the factory methods from their prev argument or
        /// by processPreviousLinkage.
        /// </summary>
        public DaliEvent previous;
        /// <summary>
        /// Timing analysis attached only when its frameID equals this event's frameID.
        /// </summary>
        public FrameDetailedInfo fdi;

        /// <summary>
        /// Copied from report byte 8 and shown as two hex digits in p_QN.
        /// </summary>
        public int SendNum = -1;
        /// <summary>
        /// Report bytes 6 and 7 read high byte first, in tenths of a millisecond as prepareData
        /// formats it, with 65535 standing for more than six seconds.
        /// </summary>
        public int Time;  // Д/Т/Л
        /// <summary>
        /// Report bytes 12 and 13 read low byte first, so bytes 0x34 and 0x12 give 0x1234.
        /// </summary>
        public int frameID = -1; // ID в BUS
        /// <summary>
        /// Bit length of the frame (8, 16, 24 or 25) chosen from the report type byte; stays -1 for
        /// NoAnswer and BusInfo reports.
        /// </summary>
        public int FrameLen = -1; // размер фрейма

        /// <summary>
        /// Frame bytes copied out of the report: two for a 16-bit frame, three for 24 or 25 bits,
        /// one for an answer, null otherwise.
        /// </summary>
        public byte[] Frame;
        public string p_FrameHEX = string.Empty;

        // Parsed
        public string p_Time = string.Empty;
        public string p_TimeStamp = string.Empty;
        public string p_QN = string.Empty;
        public string p_Source = string.Empty;

        public string p_CmdType = string.Empty;
        public string p_CmdShort = string.Empty;
        public string p_Addr = string.Empty;
        public string p_FullString = string.Empty;

        /// <summary>
        /// Set only by parseRaw, so an event built with the constructor makes prepareData return
        /// without formatting anything.
        /// </summary>
        private bool valid = false;
        private bool ready = false;
        public string p_Q = Strings.unknown;
        /// <summary>
        /// Quality level 0 to 4 used by getColorByPW; -1 means no grade has been given.
        /// </summary>
        public int p_w = -1;
        public Color p_wc = Color.White;
        public Dali.Command p_cmd = null;

        public enum RType { Unkown = 0, Sended = 1, Answer = 2, NoAnswer = 3, BusInfo = 4 }
        public enum RSrc { Unkown = 0, PC = 1, BUS = 2 }
        public enum RBus { Unkown = 0, Short = 1, FrameErr = 2, Ok = 3, SwDSI = 4, SwDALI = 5, Collision = 6, SetZeroErr = 7 }
        /// <summary>
        /// Has an entry for every RBus value, so the lookup in prepareData finds a text for any
        /// BusState, including the default Unkown.
        /// </summary>
        public static Dictionary<RBus, string> rbus_strings = new Dictionary<RBus, string>()
                                                              {
                                                                  { RBus.Unkown, "Неизвестно"},
                                                                  { RBus.Short, "Короткое замыкание/нет питания на шине!"},
                                                                  { RBus.FrameErr, "Ошибка фрейма!"},
                                                                  { RBus.Ok, "Напряжение на шине в норме"},
                                                                  { RBus.SwDSI, "Переключен в режим DSI"},
                                                                  { RBus.SwDALI, "Переключен в режим DALI"},
                                                                  { RBus.SetZeroErr, "Невозможно установить 0 при передаче"},
                                                                  { RBus.Collision, "При передаче возникла коллизия"},
                                                              };
        public RType Type;
        public RBus BusState;
        public RSrc Source;
        
        /// <summary>
        /// Links each event to the closest earlier event in the list with the same devid, walking
        /// the list in order and keeping the last event seen for each devid in an array indexed by
        /// devid. The array is sized by the largest devid, with at least one slot, so an empty list
        /// still returns true. A negative devid makes the indexing throw; that exception is caught
        /// and the method returns false, leaving any links made so far in place.
        /// </summary>
        public static bool processPreviousLinkage(List<DaliEvent> DE)
        {
            try
            {
                var maxid = 0;
                for (var i = 0; i < DE.Count(); i++)
                {
                    if (DE[i].devid > maxid)
                    {
                        maxid = DE[i].devid;
                    }
                }
                var prev_id = new DaliEvent[maxid+1];
                for (var i = 0; i < DE.Count(); i++)
                {
                    if (prev_id[DE[i].devid] != null)
                    {
                        if (DE[i].devid == prev_id[DE[i].devid].devid)
                        {
                            DE[i].previous = prev_id[DE[i].devid];
                        }
                    }
                    prev_id[DE[i].devid] = DE[i];
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Maps quality levels 0 (green) through 4 (strong red) to row colours; any other value,
        /// including the unset -1, gives white.
        /// </summary>
        public static Color getColorByPW(int pw)
        {
            switch (pw)
            {
                case 0: return Color.FromArgb(222, 242, 203);
                case 1: return Color.FromArgb(242, 234, 181);
                case 2: return Color.FromArgb(245, 204, 159);
                case 3: return Color.FromArgb(250, 208, 208);
                case 4: return Color.FromArgb(240, 132, 115);
            }
            return Color.White;
        }

        /// <summary>
        /// Writes the 33-byte record that FromSerialized reads: two 0x01 marker bytes, the 8-byte
        /// id, one devid byte, the 8-byte DateTime.ToBinary value and the 14 raw bytes. It returns
        /// null when the event was not built by parseRaw and so has no raw data.
        /// </summary>
        public byte[] Serialized()
        {
            var dt_cvt = timeStamp.ToBinary();
            if (rawdata == null) { return null; }
            if (rawdata.Count() != sizeRaw) { return null; }
            var r_size = 0;
            var ret = new byte[sizeSerialized];
            Array.Copy(_ser_startbytes, 0, ret, r_size, _ser_startbytes.Count());
            r_size += _ser_startbytes.Count();
            Array.Copy(BitConverter.GetBytes(id), 0, ret, r_size, sizeId);
            r_size += sizeId;
            // Only the low 8 bits of devid are kept, so a devid of 256 reads back as 0 and -1
            // reads back as 255.
            ret[r_size++] = (byte)devid;

            var rdt_timestamp = BitConverter.GetBytes(dt_cvt);
            Array.Copy(rdt_timestamp, 0, ret, r_size, sizeDt);
            r_size += sizeDt;

            Array.Copy(rawdata, 0, ret, r_size, sizeRaw);
            r_size += sizeRaw;
            return ret;
        }

        /// <summary>
        /// Reverses Serialized and rejects any input that is not exactly 33 bytes or does not start
        /// with the two marker bytes. The raw part is decoded again by parseRaw, after which the
        /// stored id, devid and timestamp replace the defaults. BitConverter uses the machine's
        /// byte order, so records are read back in the same order they were written on the same
        /// kind of machine.
        /// </summary>
        public static DaliEvent FromSerialized(byte[] src, DaliEvent prev = null, FrameDetailedInfo lastfdi = null)
        {
            if (src.Count() != sizeSerialized) { return null; }
            if (src[0] != _ser_startbytes[0]) { return null; }
            if (src[1] != _ser_startbytes[1]) { return null; }

            var r_size = _ser_startbytes.Count();
            var rdt_id = new Byte[sizeId];
            Array.Copy(src, r_size, rdt_id, 0, sizeId);
            r_size += sizeId;
            var rdt_devid = src[r_size++];

            var rdt_timestamp = new Byte[sizeDt];
            Array.Copy(src, r_size, rdt_timestamp, 0, sizeDt);
            r_size += sizeDt;

            var rdt_raw = new Byte[sizeRaw];
            Array.Copy(src, r_size, rdt_raw, 0, sizeRaw);

            var ret = parseRaw(rdt_raw);
            if (ret != null)
            {
                ret.id = BitConverter.ToUInt64(rdt_id, 0);
                ret.devid = rdt_devid;
                ret.timeStamp = DateTime.FromBinary(BitConverter.ToInt64(rdt_timestamp, 0));
                ret.previous = prev;
                // A matching FrameDetailedInfo gets a back-reference to this event, and it must be
                // attached before prepareData so that the quality grade can be computed.
                if (lastfdi != null)
                {
                    if (ret.frameID == lastfdi.frameID)
                    {
                        ret.fdi = lastfdi;
                        ret.fdi.r = ret;
                    }
                }
                ret.prepareData();
            }
            return ret;
        }

        /// <summary>
        /// Builds an event from a live report, where only the first 14 bytes of data are used and
        /// anything after them is ignored. The event is stamped with the local time and the next
        /// responce_id, so ids run 1, 2, 3 across all devices for the life of the process.
        /// </summary>
        public static DaliEvent FromReport(int devID, byte[] data, DaliEvent prev = null, FrameDetailedInfo lastfdi = null)
        {
            if (data.Count() < sizeRaw) { return null; }
            var tbytes = new Byte[sizeRaw];
            Array.Copy(data, 0, tbytes, 0, sizeRaw);
            var ret = parseRaw(tbytes);
            if (ret != null)
            {
                ret.timeStamp = DateTime.Now;
                ret.id = ++responce_id;
                ret.devid = devID;
                ret.previous = prev;
                if (lastfdi != null)
                {
                    if (ret.frameID == lastfdi.frameID)
                    {
                        ret.fdi = lastfdi;
                        ret.fdi.r = ret;
                    }
                }
                ret.prepareData();
            }
            return ret;
        }

        /// <summary>
        /// Shared counter for FromReport; it is never reset, and a stored record keeps its own id.
        /// </summary>
        private static ulong responce_id = 0;

        private static byte sizeRaw = 14;
        private static byte sizeStart = 2;
        private static byte sizeId = 8;
        private static byte sizeDevId = 1;
        private static byte sizeDt = 8;
        /// <summary>
        /// Adds up to 2 + 8 + 1 + 8 + 14 = 33 bytes.
        /// </summary>
        private static byte sizeSerialized = (byte)(sizeStart + sizeId + sizeDevId + sizeDt + sizeRaw);
        private static byte[] _ser_startbytes = new byte[2] { 0x01, 0x01 };
        private byte[] rawdata;
        /// <summary>
        /// Accepts only 14-byte reports whose first byte is 0x11 (bus) or 0x12 (host). Byte 1
        /// selects the type: 0x73, 0x74 and 0x76 are sent frames of 16, 25 and 24 bits, 0x72 is an
        /// 8-bit answer, 0x71 is no answer and 0x77 is bus status. Other values keep the Unkown
        /// type and the event is still returned as valid.
        /// </summary>
        private static DaliEvent parseRaw(byte[] data)
        {
            if (data.Count() != sizeRaw) { return null; }
            if ((data[0] != 0x12) && (data[0] != 0x11)) { return null; }
            var ret = new DaliEvent();
            ret.rawdata = data;
            ret.SendNum = data[8];
            ret.Time = data[6] * 256 + data[7];
            ret.frameID = data[12] + data[13] * 256;
            switch (data[0])
            {
                case 0x11:
                    {
                        ret.Source = RSrc.BUS;
                        break;
                    }
                case 0x12:
                    {
                        ret.Source = RSrc.PC;
                        break;
                    }
                default: break;
            }
            switch (data[1])
            {
                case 0x73:
                    {
                        ret.Type = RType.Sended;
                        ret.FrameLen = 16;
                        break;
                    }
                case 0x74:
                    {
                        ret.Type = RType.Sended;
                        ret.FrameLen = 25;
                        break;
                    }
                case 0x76:
                    {
                        ret.Type = RType.Sended;
                        ret.FrameLen = 24;
                        break;
                    }
                case 0x71:
                    {
                        ret.Type = RType.NoAnswer;
                        break;
                    }
                case 0x72:
                    {
                        ret.Type = RType.Answer;
                        ret.FrameLen = 8;
                        break;
                    }
                case 0x77:
                    {
                        ret.Type = RType.BusInfo;
                        break;
                    }
                default: break;
            }
            switch (ret.Type)
            {
                case RType.BusInfo:
                    {
                        // For a bus status report, byte 5 holds the state code; codes not listed
                        // leave BusState as Unkown.
                        switch (data[5])
                        {
                            case 2:
                                {
                                    ret.BusState = RBus.Short;
                                    break;
                                }
                            case 3:
                                {
                                    ret.BusState = RBus.FrameErr;
                                    break;
                                }
                            case 4:
                                {
                                    ret.BusState = RBus.Ok;
                                    break;
                                }
                            case 5:
                                {
                                    ret.BusState = RBus.SwDSI;
                                    break;
                                }
                            case 6:
                                {
                                    ret.BusState = RBus.SwDALI;
                                    break;
                                }
                            case 18:
                                {
                                    ret.BusState = RBus.SetZeroErr;
                                    break;
                                }
                            case 19:
                                {
                                    ret.BusState = RBus.Collision;
                                    break;
                                }
                            default: break;
                        }
                        break; 
                    }
                case RType.Sended:
                    {
                        switch (ret.FrameLen)
                        {
                            case 16:
                                {
                                    // A 16-bit frame sits in bytes 4 and 5; a 24- or 25-bit frame
                                    // also uses byte 3 as its first byte.
                                    ret.Frame = new byte[2] { data[4], data[5] };
                                    break;
                                }
                            case 24:
                            case 25:
                                {
                                    ret.Frame = new byte[3] { data[3], data[4], data[5] };
                                    break;
                                }
                            default: break;
                        }
                        break;
                    }
                case RType.Answer:
                    {
                        ret.Frame = new byte[1] { data[5] };
                        break;
                    }
                default: break;
            }
            ret.valid = true;
            return ret;
        }

        private static class Strings 
        {
            public static string unknown = "Неизвестно";
            public static string p_QCE = "Ошибка в процессе рассчета";
            public static string p_Q0 = "OK";
            public static string p_Q1 = "Длина бита в допуске 50-75%";
            public static string p_Q2 = "Длина бита в допуске 75-99%";
            public static string p_Q3 = "Длина бита вне допуска";
        }
        
        /// <summary>
        /// Builds every display string from the parsed fields and returns true in every path. Time
        /// is shown with one decimal below 1000, so 57 gives "5.7мс", and as whole milliseconds
        /// from 1000 up, so 1234 gives "123мс".
        /// </summary>
        public bool prepareData()
        {
            if (ready) { return true; }
            if (!valid) { return true; }
            if (Time == 65535)
            {
                p_Time = ">6с";
            }
            else if (Time > 999)
            {
                p_Time = $"{(Time / 10)}мс";
            }
            else
            {
                p_Time = $"{(Time / 10)}.{(Time % 10)}мс";
            }
            // Host events show only the device; bus events also show the source name and frameID,
            // for example "[2]:BUS:17".
            p_Source = (Source == RSrc.PC) ? $"[{devid}]:HOST" : $"[{devid}]:{Source}:{frameID}";
            p_QN = SendNum.ToString("X2");
            // Two fraction digits plus a literal zero give a three-digit millisecond field, for
            // example "12:30:05.450".
            p_TimeStamp = timeStamp.ToString("HH:mm:ss.ff") + "0";
            switch (Type)
            {
                case RType.BusInfo:
                    {
                        p_CmdShort = rbus_strings[BusState];
                        // A frame error sets level 4 here, so the timing-based grade below is
                        // skipped for it.
                        if (BusState == RBus.FrameErr) { p_w = 4; p_Q = "Ошибка фрейма!"; }
                        break;
                    }
                case RType.Sended:
                    {
                        p_FrameHEX = BitConverter.ToString(Frame).Replace("-", "");
                        switch (FrameLen)
                        {
                            case 16:
                                {
                                    // For 16-bit frames the two bytes are looked up in
                                    // Dali.CommandList; an unknown pair leaves the address empty
                                    // and sets both type and short text to "unknown".
                                    p_cmd = Dali.CommandList.GetCommand(Frame[0], Frame[1]);
                                    if (p_cmd != null)
                                    {
                                        p_Addr = Dali.Functions.GetStringAdress(Frame[0]);
                                        if (p_cmd.isSpecial) { p_Addr = "*"; }
                                        p_CmdShort = p_cmd.short_desc;
                                        // Special commands that take a DTR or data byte, and DAPC
                                        // level commands, show their second byte in decimal and
                                        // hex, so 0x80 adds " 128 (0x80)".
                                        if ((p_cmd.isSpecial && ((p_cmd.needDtr0) || (p_cmd.needDtr1) || (p_cmd.needDtr2) || (p_cmd.needData == 1))) || (p_cmd.type == "DAPC"))
                                        {
                                            p_CmdShort += " " + Frame[1].ToString() + " (0x" + Frame[1].ToString("X2") + ")";
                                        }
                                        p_CmdType = p_cmd.type;
                                    }
                                    else
                                    {
                                        p_CmdShort = p_CmdType = "unknown";
                                    }
                                    break;
                                }
                            case 24: { p_CmdType = "(DA2)"; p_CmdShort = "DA2 " + p_FrameHEX; break; }
                            case 25: { p_CmdType = "(eD)"; p_CmdShort = "eD " + p_FrameHEX; break; }
                            default: break;
                        }
                        break;
                    }
                case RType.NoAnswer: { p_CmdShort = "Нет ответа"; break; }
                case RType.Answer:
                    {
                        p_FrameHEX = Frame[0].ToString("X2");
                        p_CmdType = "Ответ";
                        p_CmdShort = "0x" + p_FrameHEX;
                        break;
                    }
                default: break;
            }
            // The grade comes from the fdi bit-length value p1: below 51 is level 0, 51 to 75 is
            // level 1, 76 to 99 is level 2, and 100 or more is level 3 with the percentage shown.
            // A calculation error is also level 3.
            if ((this.fdi != null) && ( p_w == -1 ))
            {
                if(this.fdi.CalcErr) { p_w = 3; p_Q = Strings.p_QCE; }
                else if (this.fdi.p1 < 51) { p_w = 0; p_Q = Strings.p_Q0; }
                else if (this.fdi.p1 < 76) { p_w = 1; p_Q = Strings.p_Q1; }
                else if (this.fdi.p1 < 100) { p_w = 2; p_Q = Strings.p_Q2; }
                else { p_w = 3; p_Q = Strings.p_Q3 + $" ({fdi.p1}%)"; }
            }
            p_wc = getColorByPW(p_w);
            // Joins the fixed fields first and then adds only the optional parts that are not
            // empty, so a no-answer line ends with the short text and has no hex, type or address.
            p_FullString = p_TimeStamp + ", " + p_Source + ", " + p_QN + ", " + p_Time;
            if (p_FrameHEX != "") { p_FullString += ", 0x" + p_FrameHEX; }
            if (p_CmdType != "") { p_FullString += ", " + p_CmdType; }
            if (p_Addr != "") { p_FullString += ", " + p_Addr; }
            if (p_CmdShort != "") { p_FullString += ", " + p_CmdShort; }
            return true;
        }
    }


    /// <summary>
    /// Describes one request to the interface and packs it into one of two 12-byte layouts, both
    /// holding the same report ID, mode byte, size code, frame and data fields.
    /// </summary>
    public class DaliTask
    {
        private const byte ReportID = 18;
        public byte ReqNumber;
        /// <summary>
        /// The numbers are the size codes written into the report, not bit counts; 16-bit frames
        /// use code 3, which is also the default.
        /// </summary>
        public enum frameSize
        {
            framesize_8 = 2,
            framesize_16 = 3,
            framesize_24 = 6,
            framesize_25 = 4
        }

        public byte ReqID = 1;
        public bool ModeReportBusState = false;
        public bool ModeSendTwice = false;
        public bool ModeSendDtrBefore = false;
        public bool ModeSendDevtypeBefore = false;
        public bool ModeSendActlevBefore = false;
        public frameSize FrameSize = frameSize.framesize_16;
        public byte[] Frame;
        public byte Data;
        public byte Devtype;

        public DaliTask()
        { 
        }

        /// <summary>
        /// Stores the address and command as a 16-bit frame, right-aligned in three bytes behind a
        /// zero byte.
        /// </summary>
        public DaliTask(byte addr, Dali.DaliCmd cmd, bool sendTwice = false)
        {
            Frame = new byte[3] { 0x00, addr, (byte)cmd };
            ModeSendTwice = sendTwice;
        }
        public DaliTask(byte addr, byte cmd, bool sendTwice = false)
        {
            Frame = new byte[3] { 0x00, addr, cmd };
            ModeSendTwice = sendTwice;
        }

        /// <summary>
        /// Packs the mode flags into one byte; BitArray.CopyTo puts index 0 in the least
        /// significant bit, so the flags are worth 0x04 (actual level first), 0x08 (device type
        /// first), 0x10 (DTR first), 0x20 (send twice) and 0x40 (report bus state). Setting only
        /// ModeSendTwice gives 0x20.
        /// </summary>
        private byte getDALITASK_MODE()
        {
            var workarr = new BitArray(8);
            workarr.Set(0, false);
            workarr.Set(1, false);
            workarr.Set(2, ModeSendActlevBefore);
            workarr.Set(3, ModeSendDevtypeBefore);
            workarr.Set(4, ModeSendDtrBefore);
            workarr.Set(5, ModeSendTwice);
            workarr.Set(6, ModeReportBusState);
            workarr.Set(7, false);
            var retarr = new byte[1];
            workarr.CopyTo(retarr, 0);
            return retarr[0];
        }

        /// <summary>
        /// Always returns three bytes with Frame right-aligned, so {0xA3, 0x05} becomes {0x00,
        /// 0xA3, 0x05}. A null or empty Frame gives three zeros, and a longer Frame keeps only its
        /// first three bytes.
        /// </summary>
        public byte[] GetFrame()
        {
            var ret = new byte[3] { 0, 0, 0 };
            if (Frame == null) { return ret; }
            var currentsize = Frame.Count();
            if (currentsize == 0) { return ret; }
            if (currentsize > 3) { currentsize = 3; }
            Array.Copy(Frame, 0, ret, 3 - currentsize, currentsize);
            return ret;
        }

        /// <summary>
        /// Layout with a leading zero byte before report ID 18, so every field sits one byte later
        /// than in toDaliTask_t; it has no room for ReqID.
        /// </summary>
        public byte[] toDaliUsbReport()
        {
            var ret = new byte[12];
            var frame = GetFrame();
            ret[0] = 0x00;
            ret[1] = ReportID;
            ret[2] = ReqNumber;
            ret[3] = getDALITASK_MODE();
            ret[4] = (byte)FrameSize;
            ret[5] = 0x00;
            ret[6] = frame[0];
            ret[7] = frame[1];
            ret[8] = frame[2];
            ret[9] = Data;
            ret[10] = 0x00;
            ret[11] = Devtype;
            return ret;
        }

        /// <summary>
        /// Same fields starting at byte 0, with ReqID added in the last byte.
        /// </summary>
        public byte[] toDaliTask_t()
        {
            var ret = new byte[12];
            var frame = GetFrame();
            ret[0] = ReportID;
            ret[1] = ReqNumber;
            ret[2] = getDALITASK_MODE();
            ret[3] = (byte)FrameSize;
            ret[4] = 0x00;
            ret[5] = frame[0];
            ret[6] = frame[1];
            ret[7] = frame[2];
            ret[8] = Data;
            ret[9] = 0x00;
            ret[10] = Devtype;
            ret[11] = ReqID;
            return ret;
        }

    }
}
