/*
 * Tests SLIP.SendCommand end to end through a socat pseudo-terminal pair. SLIP opens the host end,
 * while the test plays the device on the other end with a SerialPort. Each test starts one Device
 * task that reads a single framed request and writes a chosen reply, or no reply. SendCommand's
 * result, elapsed time and lastRecievedPacket are then checked. A last test drives SLIP.Packet
 * encoding and the incremental Parser directly, without a port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ValdaRex.FILE;
using Xunit;
using static ValdaRex.Tests.TheProgram;

namespace ValdaRex.Tests
{
    /// <summary>SLIP.SendCommand against a serial device the test plays, on a socat pseudo-terminal pair.</summary>
    public class SlipTests : IDisposable
    {
        /// <summary>
        /// Each instance gets a unique folder, so the socat link names never clash between tests.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "slip" + Guid.NewGuid().ToString("N"));
        readonly Process socat;
        readonly SerialPort device;
        readonly SLIP slip = new SLIP();

        public SlipTests()
        {
            Directory.CreateDirectory(dir);
            // socat creates two linked raw pseudo-terminals, with no echo, and places symlinks at
            // host and device. socat must be on the PATH.
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={dir}/host pty,raw,echo=0,link={dir}/device") { UseShellExecute = false });
            // The links appear only after socat has started, so opening the ports earlier would
            // fail.
            WaitFor(() => File.Exists($"{dir}/host") && File.Exists($"{dir}/device"));
            // The 2 s read timeout makes a device read fail instead of blocking forever when no
            // request comes.
            device = new SerialPort($"{dir}/device") { ReadTimeout = 2000 };
            device.Open();
            slip.com_SerialPort.PortName = $"{dir}/host";
        }

        public void Dispose()
        {
            // Both ports are closed before socat is killed and the folder holding the links is
            // deleted.
            device.Close();
            slip.com_SerialPort.Close();
            socat.Kill();
            Directory.Delete(dir, true);
        }

        /// <summary>The device reads one request and answers it with the given bytes.</summary>
        Task<SLIP.Packet> Device(Func<SLIP.Packet, List<byte>> answer)
        {
            // Runs on a pool thread so it can answer while SendCommand blocks the test thread.
            return Task.Run(() =>
            {
                var bytes = new List<byte>();
                while (bytes.Count(b => b == SLIP.Packet.CharEND) < 2) bytes.Add((byte)device.ReadByte());
                var request = new SLIP.Packet(bytes);
                // A null reply leaves the device silent, which is how the timeout case is set up.
                var reply = answer(request)?.ToArray();
                if (reply != null) device.Write(reply, 0, reply.Length);
                return request;
            });
        }

        [Fact]
        public void Exchange_WithATag_Succeeds()
        {
            // The reply reuses the request's tag ID and carries END and ESC bytes in its data, so
            // escaping is tested in both directions.
            var device = Device(q => new SLIP.Packet(0, q.TAGS[0].ID, new byte[] { 0xC0, 0xDB, 7 }).Encoded());
            Assert.Equal(SLIP.CmdResult.Success, slip.SendCommand(3, 5, new byte[] { 1, 0xC0 }));
            var request = device.Result;
            // The request's status byte, tag ID and data must arrive as sent, including the 0xC0
            // data byte.
            Assert.Equal(new byte[] { 3, 5, 1, 0xC0 }, new[] { request.CMDSTAT, request.TAGS[0].ID }.Concat(request.TAGS[0].DATA));
            Assert.Equal(new byte[] { 0xC0, 0xDB, 7 }, slip.lastRecievedPacket.TAGS[0].DATA);
            // The time spent is measured per exchange and cannot exceed Timeout for a reply that
            // arrived.
            Assert.InRange(slip.GetLastSpent(), TimeSpan.Zero, slip.Timeout);
        }

        [Fact]
        public void DeviceErrorReply_GivesItsCause()
        {
            // A reply with CMDSTAT 1 and tag ID 2 must come back as device_unknown_command. The
            // same status with tag 0 and no data need only fail.
            Device(q => new SLIP.Packet(1, 2, new byte[0]).Encoded());
            Assert.Equal(SLIP.CmdResult.device_unknown_command, slip.SendCommand(7));
            Device(q => new SLIP.Packet(1, 0, null).Encoded());
            Assert.NotEqual(SLIP.CmdResult.Success, slip.SendCommand(7));
        }

        [Fact]
        public void ReplyWithABadCrc_IsBadHash()
        {
            Device(q =>
            {
                var reply = new SLIP.Packet(0, 1, new byte[] { 9 }).Encoded();
                // Flips one bit in the byte just before the closing END mark, so the reply's
                // checksum no longer matches.
                reply[reply.Count - 2] ^= 0x01;
                return reply;
            });
            Assert.Equal(SLIP.CmdResult.BadHash, slip.SendCommand(2, 1, new byte[] { 9 }));
        }

        [Fact]
        public void SilentDevice_TimesOut()
        {
            Device(q => null);
            Assert.Equal(SLIP.CmdResult.Timeout, slip.SendCommand(3, 5, new byte[] { 1 }));
            // A timeout is reported no earlier than Timeout, and within one second after it.
            Assert.InRange(slip.GetLastSpent(), slip.Timeout, slip.Timeout + TimeSpan.FromSeconds(1));
            var late = new SLIP.Packet(0, 5, new byte[] { 1 }).Encoded().ToArray();
            // A reply to the timed-out request arrives late. The next exchange must still return
            // its own reply (data 2), not this stale one (data 1).
            device.Write(late, 0, late.Length);
            Thread.Sleep(200);
            Device(q => new SLIP.Packet(0, 5, new byte[] { 2 }).Encoded());
            Assert.Equal(SLIP.CmdResult.Success, slip.SendCommand(3, 5, new byte[] { 2 }));
            Assert.Equal(new byte[] { 2 }, slip.lastRecievedPacket.TAGS[0].DATA);
        }

        [Fact]
        public void SendToAPortThatIsNotThere_FailsAndIsLogged()
        {
            // The log is cleared first, so the row found below can only come from this call.
            OnUi(() => App.ClearLog());
            var missing = new SLIP();
            missing.com_SerialPort.PortName = $"{dir}/none";
            // No file exists at the port path, so sending fails at once with SendFailed and no
            // exchange takes place.
            Assert.Equal(SLIP.CmdResult.SendFailed, missing.SendCommand(3));
            WaitFor(() => OnUi(() => App.f1.listView1.Items.Cast<ListViewItem>().Any(i => i.SubItems[2].Text == $"Порт {dir}/none недоступен")));
        }

        [Fact]
        public void PacketAndParser_RoundTripEndAndEscBytes()
        {
            var data = new byte[] { 0xC0, 0xDB, 0xDC, 0xDD, 0x00 };
            var encoded = new SLIP.Packet(0xC0, 0xDB, data).Encoded();
            // The encoded form has exactly two END marks even though the data holds bytes that
            // need escaping.
            Assert.Equal(2, encoded.Count(b => b == SLIP.Packet.CharEND));
            var decoded = new SLIP.Packet(encoded);
            // Two junk bytes lead the buffer and are not returned as a packet. The two frames that
            // follow must be returned as two packets.
            var parsed = new SLIP.Packet.Parser().Parse(new byte[] { 1, 2 }.Concat(encoded).Concat(encoded).ToArray(), 0, CancellationToken.None);
            Assert.Equal(2, parsed.Count);
            // Splits one frame at every possible cut. The first part alone yields nothing, and the
            // parser must keep its partial state so the second part completes the packet.
            for (int cut = 1; cut < encoded.Count; cut++)
            {
                var parser = new SLIP.Packet.Parser();
                Assert.Empty(parser.Parse(encoded.Take(cut).ToArray(), 0, CancellationToken.None));
                parsed.AddRange(parser.Parse(encoded.Skip(cut).ToArray(), 0, CancellationToken.None));
            }
            // Two from the joined buffer plus one for each of the Count - 1 cuts.
            Assert.Equal(2 + encoded.Count - 1, parsed.Count);
            foreach (var p in parsed.Append(decoded))
            {
                Assert.Equal(SLIP.Packet.packettype.Recieved, p.Type);
                Assert.Equal(new byte[] { 0xC0, 0xDB }, new[] { p.CMDSTAT, p.TAGS[0].ID });
                Assert.Equal(data, p.TAGS[0].DATA);
            }
        }
    }
}
