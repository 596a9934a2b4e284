using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BeldeRio.Comnunication;
using Xunit;

namespace BeldeRio.Tests
{
    /// <summary>
    /// A data logger at the other end of the line: answers the Modbus_TCP frames that Update and
    /// Device write, the way their steps expect.
    /// </summary>
    internal class Logger : WareCommunication
    {
        public readonly List<byte[]> Frames = new List<byte[]>();          // every frame written
        public readonly Dictionary<int, byte[]> Packets = new Dictionary<int, byte[]>();
        public readonly Dictionary<byte, byte> Status = new Dictionary<byte, byte>(); // refusals by function
        public readonly Queue<byte> Percent = new Queue<byte>();           // inverter answers to 0x23
        public bool Silent;
        public int Lose = -1;   // packet lost on its first sending
        public string Md5;      // firmware the logger already holds
        private int count;
        private readonly List<byte> line = new List<byte>();

        public override bool isOpen() { return true; }
        public override string Open() { return ""; }
        public override void Close() { }
        public override void Read(List<byte> buffer) { buffer.AddRange(line); line.Clear(); }

        public override string Write(byte[] buf)
        {
            Frames.Add(buf);
            byte[] ans = Silent ? null : Answer(buf[7], buf.Skip(8).ToArray());
            if (ans != null)
            {
                // header as Modbus_TCP.dataPackge: sequence, protocol, length, address, function
                line.AddRange(buf.Take(4));
                line.Add((byte)((ans.Length + 2) >> 8));
                line.Add((byte)(ans.Length + 2));
                line.AddRange(buf.Skip(6).Take(2));
                line.AddRange(ans);
            }
            return "";
        }

        /// <summary>Payloads written with this function.</summary>
        public IEnumerable<byte[]> Sent(int func) => Frames.Where(f => f[7] == func).Select(f => f.Skip(8).ToArray());

        private byte[] Answer(byte func, byte[] data)
        {
            if (Status.TryGetValue(func, out byte status))
                return new[] { status };
            switch (func)
            {
                case 0x25: // stored firmware: the echoed type, then 0 and its MD5, or 1 for none
                    return Md5 == null ? new byte[] { data[0], 1 } : new byte[] { data[0], 0 }.Concat(Encoding.ASCII.GetBytes(Md5)).ToArray();
                case 0x21: // packet count, packet size
                    count = data[0] << 8 | data[1];
                    break;
                case 0x22: // type, baud/100, packet count, packet size
                    count = data[3] << 8 | data[4];
                    break;
                case 0x26: // a packet, not answered
                    int seq = data[0] << 8 | data[1];
                    if (seq == Lose)
                        Lose = -1;
                    else
                        Packets[seq] = data;
                    return null;
                case 0x27: // status and the receive map, one bit a packet
                    byte[] map = new byte[1 + (count + 7) / 8];
                    foreach (int id in Packets.Keys)
                        map[1 + id / 8] |= (byte)(1 << (id % 8));
                    return map;
                case 0x23: // the inverter's percent
                    return Percent.Count > 0 ? new[] { Percent.Dequeue() } : null;
            }
            return new byte[] { 0 };
        }
    }

    public class FirmwareUpdateTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public void Dispose() { File.Delete(path); }

        private static byte[] Firmware(int size)
        {
            byte[] file = new byte[size];
            new Random(size).NextBytes(file);
            return file;
        }

        private static string Md5(byte[] data) => Convert.ToHexStringLower(MD5.HashData(data));

        private FWPackge Pack(byte[] file)
        {
            File.WriteAllBytes(path, file);
            var pack = new FWPackge(512);
            Assert.True(pack.bin(path, 1));
            return pack;
        }

        /// <summary>
        /// As FirmwareUpdate's timer: run until status drops, then stop until it reports the end.
        /// Returns the progress values in the order they appeared.
        /// </summary>
        private static List<byte> Drive(Update u)
        {
            var seen = new List<byte>();
            for (int tick = 0; tick < 20000; tick++)
            {
                string msg = "";
                if (!u.end)
                {
                    u.run();
                    if (!u.status)
                        u.end = true;
                }
                else if (u.stop(ref msg))
                    return seen;
                if (seen.Count == 0 || seen[seen.Count - 1] != u.progress)
                    seen.Add(u.progress);
            }
            throw new Xunit.Sdk.XunitException("the update never ended");
        }

        /// <summary>
        /// All three packets arrived, the lost one on its second sending after a second map query;
        /// then the total size and MD5 of the file went out.
        /// </summary>
        private static void AssertDelivered(Logger logger, byte[] file)
        {
            Assert.Equal(new[] { 0, 1, 2, 1 }, logger.Sent(0x26).Select(d => d[0] << 8 | d[1]));
            Assert.Equal(2, logger.Sent(0x27).Count());
            Assert.Equal(file, logger.Packets.OrderBy(p => p.Key).SelectMany(p => p.Value.Skip(2).Take(512)).Take(file.Length));
            Assert.Equal(new byte[] { 0, 0, 0x05, 0x14 }.Concat(Encoding.ASCII.GetBytes(Md5(file))), logger.Sent(0x28).Single());
        }

        [Fact]
        public void BinSplitsTheFileIntoNumberedPaddedPacketsWithCrc()
        {
            byte[] file = Firmware(1300);
            FWPackge pack = Pack(file);
            Assert.Equal(1300, pack.size);
            Assert.Equal(Md5(file), pack.MD5);
            Assert.Equal(3, pack.packge.Count);
            Assert.Equal(new byte[1], pack.tab);
            for (int i = 0; i < 3; i++)
            {
                byte[] p = pack.packge[i];
                Assert.Equal(516, p.Length);
                Assert.Equal(i, p[0] << 8 | p[1]);
                // the short last packet is filled with 0xFF, and the CRC covers the fill too
                byte[] data = file.Skip(512 * i).Take(512).ToArray();
                Assert.Equal(data.Concat(Enumerable.Repeat((byte)0xFF, 512 - data.Length)), p.Skip(2).Take(512));
                ushort crc = Modbus.CRC(p, 2, 514);
                Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, p.Skip(514));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BinOfAControlBoardFileChecksTheMd5Inside(bool intact)
        {
            byte[] file = Firmware(2000);
            Encoding.ASCII.GetBytes(Md5(file.Skip(48).ToArray())).CopyTo(file, 5);
            if (!intact)
                file[100] ^= 1;
            File.WriteAllBytes(path, file);
            Assert.Equal(intact, new FWPackge(512).bin(path, 0));
        }

        [Fact]
        public void UpdateSendsTheFileResendsALostPacketAndEndsAt100()
        {
            byte[] file = Firmware(1300);
            var logger = new Logger { Lose = 1 };
            var u = new Update(Pack(file), logger);
            Drive(u);
            Assert.Equal(100, u.progress);
            AssertDelivered(logger, file);
            Assert.Equal(new byte[] { 0 }, logger.Sent(0x29).Single()); // end, reason 0: finished
        }

        [Theory]
        [InlineData(0x21, 1, 1)]   // busy
        [InlineData(0x21, 2, 1)]   // packets too long
        [InlineData(0x27, 1, 82)]  // storing failed
        [InlineData(0x28, 1, 98)]  // MD5 check failed
        public void UpdateRefusedByTheLoggerEndsWithReasonError(int func, byte status, int progress)
        {
            var logger = new Logger();
            logger.Status[(byte)func] = status;
            var u = new Update(Pack(Firmware(1300)), logger);
            Drive(u);
            Assert.Equal(progress, u.progress);
            Assert.Single(logger.Sent(func));                         // no retry
            Assert.Equal(new byte[] { 1 }, logger.Sent(0x29).Single()); // end, reason 1: error
        }

        [Fact]
        public void DeviceSendsTheFileThroughTheLoggerThenFollowsTheInverterTo100()
        {
            byte[] file = Firmware(1300);
            var logger = new Logger { Lose = 1 };
            logger.Percent.Enqueue(60);
            logger.Percent.Enqueue(100);
            var d = new Device(Pack(file), logger, 3, 7, 9600);
            List<byte> seen = Drive(d);
            Assert.Equal(100, d.progress);
            // type, baud/100, packet count and size, to the inverter's address as the polls
            Assert.Equal(new byte[] { 3, 0, 96, 0, 3, 2, 0 }, logger.Sent(0x22).Single());
            Assert.All(logger.Frames.Where(f => f[7] == 0x22 || f[7] == 0x23), f => Assert.Equal(7, f[6]));
            AssertDelivered(logger, file);
            Assert.Equal(new byte[] { 0 }, logger.Sent(0x29).Single()); // a verified file
            // 50 when the logger holds it, 60% of the inverter gives 80, and a second poll
            // after 80 silent calls gives 100
            Assert.Equal(new byte[] { 50, 80, 100 }, seen.SkipWhile(p => p < 50));
            Assert.Equal(2, logger.Sent(0x23).Count());
        }

        [Fact]
        public void DeviceStoppedDuringTheInverterUpdateAsksTheLoggerToCancel()
        {
            var logger = new Logger();
            logger.Percent.Enqueue(60);
            var d = new Device(Pack(Firmware(1300)), logger, 3, 7, 9600);
            for (int i = 0; i < 5000 && d.progress != 80; i++)
                d.run();
            d.end = true;
            Drive(d);
            Assert.Equal(new byte[] { 1 }, logger.Sent(0x24).Single());
            Assert.Equal(0x24, logger.Frames.Last()[7]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoggerHoldingTheSameFirmwareSkipsTheTransfer(bool inverter)
        {
            byte[] file = Firmware(1300);
            var logger = new Logger { Md5 = Md5(file) };
            logger.Percent.Enqueue(100);
            FWPackge pack = Pack(file);
            Update u = inverter ? new Device(pack, logger, 3, 7, 9600) : new Update(pack, logger);
            Drive(u);
            Assert.Equal(100, u.progress);
            Assert.Empty(logger.Sent(0x26));
            // the packet count goes out as 0
            byte[] announce = logger.Sent(inverter ? 0x22 : 0x21).Single();
            Assert.Equal(0, announce[inverter ? 3 : 0] << 8 | announce[inverter ? 4 : 1]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SilentLoggerEndsInTheTimeoutAfterTenResends(bool inverter)
        {
            var logger = new Logger { Silent = true };
            FWPackge pack = Pack(Firmware(1300));
            Update u = inverter ? new Device(pack, logger, 3, 7, 9600) : new Update(pack, logger);
            Drive(u);
            Assert.False(u.status);
            Assert.Equal(0, u.progress);
            Assert.Equal(11, logger.Sent(0x25).Count());
            Assert.Equal(new byte[] { 1 }, logger.Sent(0x29).Single()); // end, reason 1: error
        }
    }
}
