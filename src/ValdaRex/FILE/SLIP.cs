/*
 * Talks to a device over a serial port with SLIP-framed packets. Each packet is a command or
 * status byte, then optional tags (an ID, a two-byte big-endian length and data), then a 16-bit
 * CRC, all escaped and wrapped in END bytes. SendCommand encodes a Packet and writes it through
 * UART_TX, then polls the port every 10 ms, adding bytes to a shared receive buffer until a full
 * frame decodes or Timeout passes, and maps the reply to a CmdResult. LastSendedPacket and
 * lastRecievedPacket keep the last exchange for GetLastSpent and for callers that read reply tags.
 * Packet.Parser is a separate, stateful decoder that splits a byte stream into frames and keeps a
 * partly read frame between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;

namespace ValdaRex.FILE
{
    public class SLIP
    {
        /// <summary>
        /// The device_ values come from a reply with status 1, and the UnexpectedResponce values
        /// from a reply that passed its CRC but does not fit the request; Resultmessage holds a
        /// text for each value.
        /// </summary>
        public enum CmdResult
        {
            Unknown, SendFailed, Timeout, UnexpectedResponce, UnexpectedResponce1, 
            UnexpectedResponce2, UnexpectedResponce3, BadHash,
            device_crc_error_or_frame_error, device_unknown_command, device_unknown_tag, device_writeerror,
            Success
        }
        /// <summary>
        /// Set by UART_RX and cleared by UART_FLUSH and UART_GetRXBytes; SendCommand does not read
        /// it, and it is exposed only through UART_HaveNewBytes.
        /// </summary>
        private bool com_NewData;
        /// <summary>
        /// Port name and speed are left to the caller; UART_TX opens the port on the first write if
        /// it is closed.
        /// </summary>
        public SerialPort com_SerialPort = new SerialPort();
        /// <summary>
        /// Accumulates raw bytes across polls until a reply decodes; UART_RX, UART_GetRXBytes and
        /// UART_FLUSH all share this one list.
        /// </summary>
        private List<byte> com_Recieved = new List<byte>();

        /// <summary>
        /// After a failed write this becomes an empty packet with Time set to DateTime.MinValue.
        /// </summary>
        public Packet LastSendedPacket = new Packet();
        public Packet lastRecievedPacket = new Packet();
        /// <summary>
        /// With the default 300 ms and 10 ms sleeps, SendCommand polls about 30 times before
        /// reporting Timeout.
        /// </summary>
        public TimeSpan Timeout = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// With no tag data the packet carries no tags, so the frame body is just the command byte
        /// followed by the CRC.
        /// </summary>
        public CmdResult SendCommand(byte CMD)
        {
            return SendCommand(CMD, 0, null, false);
        }
        /// <summary>
        /// A null TAGDATA adds no tag at all and TAG is ignored, while an empty array adds a tag
        /// with length 0.
        /// </summary>
        public CmdResult SendCommand(byte CMD, byte TAG, byte[] TAGDATA, bool TagDataIsOneByte = false)
        {
            Packet p = new Packet(CMD, TAG, TAGDATA, TagDataIsOneByte);
            return SendCommand(p);
        }
        public CmdResult SendCommand(Packet p)
        {
            // The requested command and first tag ID are kept so the reply can be checked against
            // them.
            byte reqcmd = p.CMDSTAT;
            byte reqtag = 0;
            if (p.TAGS.Count > 0) reqtag = p.TAGS[0].ID;
            if (UART_TX(p.Encoded()))
            {
                // The send time is stamped only after a successful write, so the timeout window
                // and GetLastSpent start from the write.
                p.Time = DateTime.Now;
                LastSendedPacket = p;
            }
            else
            {
                LastSendedPacket = new Packet();
                LastSendedPacket.Time = DateTime.MinValue;
                return CmdResult.SendFailed;
            }
            while (DateTime.Now - p.Time < Timeout)
            {
                Thread.Sleep(10);
                if (com_SerialPort.BytesToRead > 0)
            {
                    UART_RX();
                    // The packet is rebuilt from the whole accumulated buffer on every poll; while
                    // the buffer lacks two distinct END bytes the type stays Unknown, neither
                    // branch below matches, and polling goes on.
                    Packet r = new Packet(UART_GetRXBytes());

                    // Any decoded reply clears the receive buffer, and UART_TX drops what is left
                    // in the port, so bytes that arrive late from this exchange cannot mix into
                    // the next one.
                    if (r.Type == Packet.packettype.Recieved)
                    {                        
                        lastRecievedPacket = r;
                        UART_FLUSH();
                        // Status 1 means the device reports an error, and the first tag's ID gives
                        // the cause. An error with no tag, or with any other tag, maps to
                        // device_writeerror for command 2; otherwise the checks continue below
                        // and it is never a success.
                        if (r.CMDSTAT == 1)// in case of error
                        {
                            if (r.TAGS.Count > 0)
                            {
                                if (r.TAGS[0].ID == 1) return CmdResult.device_crc_error_or_frame_error;
                                if (r.TAGS[0].ID == 2) return CmdResult.device_unknown_command;
                                if (r.TAGS[0].ID == 3) return CmdResult.device_unknown_tag;
                            }
                            if (reqcmd == 2) return CmdResult.device_writeerror;
                        }
                        // Only statuses 0 and 1 are known; any higher status is rejected before
                        // the tags are checked.
                        if (r.CMDSTAT > 1) return CmdResult.UnexpectedResponce1;
                        // A reply to command 2 must carry no tags, and a reply to command 3 must
                        // start with the requested tag; for example, a request with cmd 3 and tag
                        // 5 answered by status 0 with tag 6 gives UnexpectedResponce2.
                        if (r.TAGS.Count > 0)
                        {
                            if (reqcmd == 2) return CmdResult.UnexpectedResponce;
                            if (reqcmd == 3 & reqtag != r.TAGS[0].ID) return CmdResult.UnexpectedResponce2;
                        }
                        if (reqcmd == 3 & r.TAGS.Count == 0) return CmdResult.UnexpectedResponce3;
                        lastRecievedPacket = r;
                        if (r.CMDSTAT == 1) return CmdResult.UnexpectedResponce;
                        // Reached only with status 0, after every tag check has passed.
                        return CmdResult.Success;
                    }
                    // Bad means a CRC mismatch or fewer than three bytes between the END bytes.
                    if (r.Type == Packet.packettype.Bad)
                    {
                        UART_FLUSH();
                        lastRecievedPacket = r;
                        return CmdResult.BadHash;
                    }
                }
            }
            // The empty packet's Time is the moment of timeout, so GetLastSpent then reports
            // roughly Timeout.
            lastRecievedPacket = new Packet();
            UART_FLUSH();
            return CmdResult.Timeout;
        }

        /// <summary>
        /// Each of the 13 CmdResult values has an entry, so looking up any result finds a message.
        /// </summary>
        public static Dictionary<CmdResult, string> Resultmessage = new Dictionary<CmdResult, string>
        {
            {CmdResult.Unknown, "Ошибка. Приложение: Результат неизвестен"},
            {CmdResult.SendFailed, "Ошибка. Приложение: не удалось отправить команду"},
            {CmdResult.Timeout, "Ошибка. Приложение: таймаут"},
            {CmdResult.UnexpectedResponce, "Ошибка. Приложение: неожиданный ответ от устройства."},
            {CmdResult.UnexpectedResponce1, "Ошибка. Приложение: неожиданный ответ от устройства. Неизвестный статус."},
            {CmdResult.UnexpectedResponce2, "Ошибка. Приложение: неожиданный ответ от устройства. Запрошенный и полученный тэги не совпадают."},
            {CmdResult.UnexpectedResponce3, "Ошибка. Приложение: неожиданный ответ от устройства. Ни один тэг не был передан."},
            {CmdResult.BadHash, "Ошибка. Приложение: контрольная сумма не совпадает в полученном пакете"},
            { CmdResult.device_crc_error_or_frame_error, "Ошибка. Устройство: ошибка кадра или контрольной суммы" },
            {CmdResult.device_unknown_command, "Ошибка. Устройство: неизвестная команда"},
            {CmdResult.device_unknown_tag,"Ошибка. Устройство: неизвестный тэг"},
            {CmdResult.device_writeerror, "Ошибка. Устройство: ошибка записи"},
            {CmdResult.Success , "Успешно"}
        };
        /// <summary>
        /// For example, a write stamped at T and a reply decoded 40 ms later give 40 ms; after a
        /// send failure the sent time is MinValue and the span becomes huge.
        /// </summary>
        public TimeSpan GetLastSpent()
        {
            return lastRecievedPacket.Time - LastSendedPacket.Time;
        }

        #region raw uart
        public void UART_FLUSH()
        {
            com_Recieved.Clear();
            com_NewData = false;
        }
        public bool UART_HaveNewBytes()
        {
            return com_NewData;
        }
        /// <summary>
        /// Returns the live buffer rather than a copy, so later reads and flushes change it; the
        /// Packet constructor copies the bytes it needs with GetRange before SendCommand flushes.
        /// </summary>
        public List<byte> UART_GetRXBytes()
        {
            com_NewData = false;
            return com_Recieved;
        }

        /// <summary>
        /// Reads exactly the bytes reported as waiting and adds them to the buffer; a read failure
        /// is logged and leaves the buffer as it was.
        /// </summary>
        private void UART_RX()
        {
            try
            {
                int bytestoread = com_SerialPort.BytesToRead;
                byte[] buffer = new byte[bytestoread];
                com_SerialPort.Read(buffer, 0, bytestoread);
                com_Recieved.AddRange(buffer);
                com_NewData = true;
            }
            catch (Exception ex)
            {
                App.LOG.log(ex);
            }
        }
        public bool UART_TX(List<byte> b)
        {
            try
            {
                if (!com_SerialPort.IsOpen) com_SerialPort.Open();
                // Stale input is dropped before each write so leftovers from an earlier exchange
                // cannot be taken as the reply.
                com_SerialPort.DiscardInBuffer();
                com_SerialPort.Write(b.ToArray(), 0, b.Count());
                return true;
            }
            catch
            {
                // Any failure, including a failed Open, is logged and reported as false, which
                // SendCommand turns into SendFailed.
                App.LOG.log("Ошибка записи в порт", "Порт " + com_SerialPort.PortName + " недоступен", 1, false);
                return false;
            }

        }
        #endregion
        /// <summary>
        /// One packet either built for sending or decoded from received bytes; Type tells which,
        /// and only Sending and Recieved packets can be encoded.
        /// </summary>
        public class Packet
        {

            /// <summary>
            /// Holds the command byte for a packet being sent and the status byte for a decoded
            /// reply.
            /// </summary>
            public byte CMDSTAT;
            public enum packettype { Unknown, Bad, Empty, Recieved, Sending }
            public readonly packettype Type;
            /// <summary>
            /// When set, NotEncoded writes the first tag's ID and one data byte, with no length
            /// field.
            /// </summary>
            private bool HaveOneByteAfterCmdInsteadTag;
            /// <summary>
            /// Byte order of the CRC on the wire: true puts the low byte first.
            /// </summary>
            public bool CRCLH = true;
            /// <summary>
            /// Stamped when a packet is built for sending or decoded from a list, and reset by
            /// SendCommand after the write; packets from the parser constructor keep MinValue.
            /// </summary>
            public DateTime Time = DateTime.MinValue;
            public readonly bool Ready;
            public List<byte> source;
            public List<TAG> TAGS = new List<TAG>();

            public Packet()
            {
                Type = packettype.Empty;
                Time = DateTime.Now;
            }
            /// <summary>
            /// Decodes a frame from Parser that is already unescaped and still holds its leading
            /// and trailing END. For C0 01 05 00 02 AA BB c1 c2 C0 (count 10), the CRC covers bytes
            /// 1 to 6 and is compared with bytes 7 and 8; then status 01 and tag 05 with data AA BB
            /// are read.
            /// </summary>
            public Packet(List<byte> bytes, int count)
            {
                Type = packettype.Unknown;               
                int realcount = count;
                if (realcount < 4)
                {
                    Type = packettype.Bad;
                    return;
                }
                //CRC
                byte[] _crct = CRC16(bytes.GetRange(1, realcount - 4));
                if (bytes[realcount - 3] != _crct[0] || bytes[realcount - 2] != _crct[1])
                {
                    Type = packettype.Bad; return;
                }
                
                // Stops the tag loop before the two CRC bytes and the closing END.
                realcount = count - 3;

                CMDSTAT = bytes[1];
                int index = 2;
                int tlvlen = 0;
                while (index < realcount)
                {
                    TAG t = new TAG(bytes[index++]);
                    // Big-endian length: bytes 01 02 give 258 data bytes.
                    tlvlen = (256 * bytes[index++]) + bytes[index++];
                    t.DATA = bytes.GetRange(index, tlvlen).ToArray();
                    index += tlvlen;
                    TAGS.Add(t);
                }
                Type = packettype.Recieved;
            }
            private byte[] CRC16(byte[] buf, int start, int end)
            {
                ushort _crc = 0xFFFF;
                for (int p = start; p < end; p++)
                {
                    _crc = (ushort)(_crc ^ buf[p]);
                    for (int i = 8; i != 0; i--)
                    {
                        if ((_crc & 0x0001) != 0)
                        {
                            _crc >>= 1;
                            _crc ^= 0xA001;
                        }
                        else _crc >>= 1;
                    }
                }
                if (CRCLH) return new byte[2] { (byte)(_crc % 256), (byte)(_crc / 256) };
                else return new byte[2] { (byte)(_crc / 256), (byte)(_crc % 256) };
            }
            /// <summary>
            /// Decodes a reply from raw received bytes and keeps only what lies between the first
            /// and the last END byte. If there are fewer than two such bytes the type stays
            /// Unknown, which SendCommand treats as not yet complete.
            /// </summary>
            public Packet(List<byte> bytes)
            {
                Type = packettype.Unknown;                
                Time = DateTime.Now;
                int start = bytes.FindIndex(i => i == CharEND);
                if (start < 0) return;
                int end = bytes.FindLastIndex(i => i == CharEND);
                if (end < 0) return;
                if (start == end) return;
                // GetRange copies the bytes, so the sentinel that EscapesRemove appends does not
                // reach the caller's buffer.
                bytes = EscapesRemove(bytes.GetRange(start + 1, end - start - 1));
                int realcount = bytes.Count;
                if (realcount < 3)
                {
                    Type = packettype.Bad;
                    return;
                }
                // For C0 00 c1 c2 C0 the three inner bytes pass the length check, and the CRC
                // covers only the status byte 00.
                byte[] _crct = CRC16(bytes.GetRange(0, realcount - 2));
                if (bytes[realcount - 2] != _crct[0] || bytes[realcount - 1] != _crct[1])
                {
                    Type = packettype.Bad; return;
                }
                realcount = bytes.Count() - 2;
                CMDSTAT = bytes[0];
                // A reply holding only a status byte is complete, with no tags.
                if (realcount == 1)
                {
                    Type = packettype.Recieved; return;
                }
                int index = 1;
                int tlvlen = 0;
                while (index < realcount)
                {
                    TAG t = new TAG(bytes[index++]);
                    tlvlen = (256 * bytes[index++]) + bytes[index++];
                    t.DATA = bytes.GetRange(index, tlvlen).ToArray();
                    index += tlvlen;
                    TAGS.Add(t);
                }
                Type = packettype.Recieved;
            }
            /// <summary>
            /// Builds an outgoing packet with at most one tag.
            /// </summary>
            public Packet(byte CMD, byte TAGID, byte[] TAGDATA, bool TagDataIsOneByte = false)
            {
                Time = DateTime.Now;
                HaveOneByteAfterCmdInsteadTag = TagDataIsOneByte;
                Type = packettype.Sending;
                CMDSTAT = CMD;
                if (TAGDATA != null) TAGS.Add(new TAG(TAGID, TAGDATA));
            }
            public bool isvalid()
            {
                if (Type == packettype.Sending | Type == packettype.Recieved) return true;
                return false;
            }
            public List<byte> NotEncoded()
            {
                List<byte> b = new List<byte>();
                if (Type != packettype.Sending && Type != packettype.Recieved) return b;
                b.Add(CMDSTAT);

                // In one-byte mode only the first tag is written: its ID, then its first data byte
                // if it has one.
                if (HaveOneByteAfterCmdInsteadTag == true & TAGS != null)
                {
                    b.Add(TAGS[0].ID);// Tag 1
                    if (TAGS[0].DATA.Count() > 0) b.Add(TAGS[0].DATA[0]);
                }
                else if (TAGS != null)
                {
                    for (int i = 0; i < TAGS.Count(); i++)
                    {
                        b.Add(TAGS[i].ID);// Tag 1
                        // A tag whose DATA is null is written as its ID alone, with no length
                        // field.
                        if (TAGS[i].DATA != null)
                        {
                            b.Add((byte)(TAGS[i].DATA.Count() / 256)); //Size Tag 1
                            b.Add((byte)(TAGS[i].DATA.Count() % 256)); //Size Tag 1
                            b.AddRange(TAGS[i].DATA);
                        }
                    }
                }
                // The CRC covers the command byte and all tag bytes; for cmd 03 and tag 07 with
                // data 01 02, the body is 03 07 00 02 01 02 followed by two CRC bytes.
                b.AddRange(CRC16(b));
                return b;
            }
            /// <summary>
            /// Escaping happens after the CRC is added, so CRC bytes equal to END or ESC are
            /// escaped as well; a non-sendable packet yields an empty list with no END bytes.
            /// </summary>
            public List<byte> Encoded()
            {
                List<byte> b = NotEncoded();
                if (b.Count == 0) return b;
                //Escape all bytes that have value of 0xC0 or 0xDB
                b = EscapesAdd(b);
                b.Insert(0, CharEND); //Add END at start
                b.Add(CharEND); //Add END at end
                return b;
            }

            /// <summary>
            /// END becomes DB DC and ESC becomes DB DD, so no END byte is left inside the frame
            /// body.
            /// </summary>
            private List<byte> EscapesAdd(List<byte> BytesIn)
            {
                List<byte> newb = new List<byte>();
                foreach (byte _b in BytesIn)
                {
                    if (_b == CharEND) newb.AddRange(CharENDReplace);
                    else if (_b == CharESC) newb.AddRange(CharESCReplace);
                    else newb.Add(_b);
                }
                return newb;
            }
            private List<byte> EscapesRemove(List<byte> BytesIn)
            {
                List<byte> newb = new List<byte>();
                // The appended zero lets the loop read i + 1 at the last real byte, and the loop
                // bound stops before the zero itself. A lone DB not followed by DC or DD is kept
                // as it is.
                BytesIn.Add(0);
                for (int i = 0; i < BytesIn.Count() - 1; i++)
                {
                    if (BytesIn[i] == CharENDReplace[0] && BytesIn[i + 1] == CharENDReplace[1])
                    {
                        newb.Add(CharEND); i++;
                    }
                    else if (BytesIn[i] == CharESCReplace[0] && BytesIn[i + 1] == CharESCReplace[1])
                    {
                        newb.Add(CharESC); i++;
                    }
                    else
                        newb.Add(BytesIn[i]);
                }
                return newb;
            }

            /// <summary>
            /// Reflected CRC-16 with polynomial 0xA001 and start value 0xFFFF, as used by Modbus. A
            /// result of 0x1234 is returned as 34 12 when CRCLH is true and as 12 34 otherwise.
            /// </summary>
            private byte[] CRC16(List<byte> buf)
            {
                ushort _crc = 0xFFFF;
                foreach (byte _b in buf)
                {
                    _crc = (ushort)(_crc ^ _b);
                    for (int i = 8; i != 0; i--)
                    {
                        if ((_crc & 0x0001) != 0)
                        {
                            _crc >>= 1;
                            _crc ^= 0xA001;
                        }
                        else _crc >>= 1;
                    }
                }
                if (CRCLH) return new byte[2] { (byte)(_crc % 256), (byte)(_crc / 256) };
                else return new byte[2] { (byte)(_crc / 256), (byte)(_crc % 256) };
            }
            /// <summary>
            /// One tag: ID is written as one byte and the length of DATA as two big-endian bytes.
            /// </summary>
            public class TAG
            {
                public byte ID;
                public byte[] DATA;
                public TAG(byte ID)
                {
                    this.ID = ID;
                }
                public TAG(byte ID, byte[] DATA)
                {
                    this.ID = ID;
                    this.DATA = DATA;
                }
            }
            /// <summary>
            /// Splits a byte stream into frames across calls; one instance must be kept per stream,
            /// because its fields carry an unfinished frame over to the next call.
            /// </summary>
            public class Parser
            {
                /// <summary>
                /// Read position in the current raw array; it is reset to startpos on each call.
                /// </summary>
                private int pos = 0;
                /// <summary>
                /// The frame being built: its opening END, then unescaped bytes, and finally the
                /// closing END.
                /// </summary>
                private List<byte> bytes = new List<byte>();
                /// <summary>
                /// True when the previous call ended right after an ESC byte, so the next call's
                /// first byte may complete an escape pair.
                /// </summary>
                private bool esc = false;
                /// <summary>
                /// Returns the frames completed in raw, Bad ones included; bytes outside a frame
                /// that are not END are skipped. The closing END is used up, so each frame needs
                /// its own opening END. Two END bytes in a row yield a two-byte frame, which
                /// decodes as Bad.
                /// </summary>
                public List<Packet> Parse(byte[] raw, int startpos, CancellationToken cancel)
                {
                    List<Packet> p = new List<Packet>();
                    pos = startpos;
                    while (pos < raw.Count() && !cancel.IsCancellationRequested)
                    {
                        // A frame left open by the previous call goes on with this call's bytes.
                        byte b = bytes.Count > 0 ? CharEND : raw[pos++];
                        if (b == CharEND)//start
                        {
                            // When a frame is resumed, its opening END is already stored and is
                            // not added again.
                            if (bytes.Count == 0) bytes.Add(b);

                            while (pos < raw.Count() && !cancel.IsCancellationRequested)
                            {
                                // An escape pair is recognised when both of its bytes are in raw,
                                // or when its first byte ended the previous call (esc).
                                bool pair = esc && (raw[pos] == CharENDReplace[1] || raw[pos] == CharESCReplace[1]);
                                esc = false;
                                // The ESC stored at the end of the previous call is replaced by
                                // the byte it stands for.
                                if (pair) { bytes[bytes.Count - 1] = raw[pos++] == CharENDReplace[1] ? CharEND : CharESC; continue; }
                                // A two-byte escape is checked only when both bytes lie within
                                // raw; an ESC at the very end is stored as is and marked with esc.
                                if (pos < raw.Count() - 1)
                                {
                                    if (raw[pos] == CharENDReplace[0] && raw[pos + 1] == CharENDReplace[1])
                                    {
                                        bytes.Add(CharEND);
                                        pos += 2;
                                        continue;
                                    }
                                    else if (raw[pos] == CharESCReplace[0] && raw[pos + 1] == CharESCReplace[1])
                                    {
                                        bytes.Add(CharESC);
                                        pos += 2;
                                        continue;
                                    }
                                }
                                b = raw[pos++];
                                bytes.Add(b);
                                esc = b == CharESC && pos == raw.Count();
                                if (b == CharEND)
                                {
                                    // The frame, with both END bytes, goes to the count-based
                                    // constructor, which checks its CRC and reads its tags.
                                    p.Add(new Packet(bytes, bytes.Count()));
                                    bytes.Clear();
                                    break;
                                }
                            }
                        }
                    }
                    return p;
                }
            }


            /// <summary>
            /// SLIP framing bytes: END marks frame edges, and ESC starts a two-byte replacement for
            /// END or ESC inside a frame.
            /// </summary>
            public static byte CharEND = 0xC0;
            public static byte[] CharENDReplace = new byte[2] { 0xDB, 0xDC };
            public static byte CharESC = 0xDB;
            public static byte[] CharESCReplace = new byte[2] { 0xDB, 0xDD };

        }
    }
}
