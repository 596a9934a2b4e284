using System;
using System.Collections.Generic;
using System.Linq;
using BeldeRio.Comnunication;
using Xunit;

namespace BeldeRio.Tests
{
    /// <summary>
    /// Modbus RTU on the serial line: frames, reply check, frame search, read queue and value decoding.
    /// </summary>
    public class ModbusTests
    {
        internal static byte[] H(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        [Fact]
        public void ReadAndWriteFramesCarryCrcLowByteFirst()
        {
            Assert.Equal(H("01 03 00 00 00 0A C5 CD"), Modbus.send(1, (byte)Modbus.FunctionCode.READ_HOLD, 0, 10));
            Assert.Equal(H("01 10 01 00 00 01 02 12 34 BB E7"), Modbus.send(1, 0x0100, new byte[] { 0x12, 0x34 }));
        }

        // -1: no reply, which the caller must treat as a failure (neither 0 nor 1)
        [Theory]
        [InlineData("01 03 00 00 00 01 84 0A", "01 03 02 00 2A 39 9B", 0)]
        [InlineData("01 10 01 00 00 01 02 12 34 BB E7", "01 10 01 00 00 01 00 35", 0)]
        [InlineData("01 03 00 00 00 01 84 0A", "01 03 02 00", 1)]
        [InlineData("01 03 00 00 00 01 84 0A", "", -1)]
        [InlineData("01 03 00 00 00 01 84 0A", "01 03 02 00 2A 39 9C", 4)]
        [InlineData("01 03 00 00 00 01 84 0A", "01 83 02 C0 F1", 0x82)]
        [InlineData("01 03 00 00 00 01 84 0A", "01 83 02 C0 F2", 4)]                   // exception with a bad CRC
        [InlineData("01 03 00 00 00 01 84 0A", "02 03 02 00 2A 7D 9B", 3)]             // another slave
        [InlineData("01 03 00 00 00 01 84 0A", "01 04 02 00 2A 38 EF", 3)]             // another function
        [InlineData("01 03 00 00 00 01 84 0A", "01 03 04 00 2A 00 00 DB FB", 3)]       // two registers for one
        [InlineData("01 10 01 00 00 01 02 12 34 BB E7", "01 10 01 01 00 01 51 F5", 3)] // echo of another register
        public void CheckClassifiesReplies(string request, string reply, int expected)
        {
            int ret = Modbus.check(H(request), reply == "" ? null : H(reply));
            if (expected < 0)
                Assert.True(ret > 1, "no reply gave " + ret);
            else
                Assert.Equal(expected, ret);
        }

        [Fact]
        public void DataPackAndDataFindAcrossTwoReadsAfterNoise()
        {
            Modbus.Addr = 5;
            Assert.Equal(H("05 10 04 38 00 02 04 00 01 04 80 84 4D"),
                Modbus.dataPack(0x10, H("04 38 00 02 04 00 01 04 80")));

            byte[] reply = H("05 10 04 38 00 02 C0 B1");
            List<byte> rx = H("FF 13 05 99").Concat(reply.Take(3)).ToList();
            Assert.Null(Modbus.dataFind(rx));
            rx.AddRange(reply.Skip(3));
            Assert.Equal(reply, Modbus.dataFind(rx));
            Assert.Empty(rx);
        }

        // a false start (address, then a write function) drops one byte, not the frame behind it
        [Fact]
        public void DataFindTakesAnExceptionAndAReadReplyWholeFromNoise()
        {
            Modbus.Addr = 5;
            byte[] exception = H("05 90 03 4D C0");
            byte[] read = H("05 03 04 11 22 33 44 0E 06");
            List<byte> rx = H("00 05").Concat(exception).Concat(H("05 06")).Concat(read).Concat(H("05")).ToList();
            Assert.Equal(exception, Modbus.dataFind(rx));
            Assert.Equal(read, Modbus.dataFind(rx));
            Assert.Equal(H("05"), rx);
        }

        [Theory]
        [InlineData("FF FE", 0, 1, 65534L)]
        [InlineData("FF FE", -1, 1, -2L)]
        [InlineData("56 78 92 34", 0, 2, 0x92345678L)]
        [InlineData("FF FE FF FF", -100, 2, -2L)]
        public void ValueConversionDecodesRegisters(string regs, long min, int width, long expected)
        {
            Assert.Equal(expected, ValueConversion.get(min, width).convert(H(regs)));
        }

        // "addr:size" reads queued one after another, and the queue they leave
        [Theory]
        [InlineData("10:2 12:1", "10:3")]           // continues the last read
        [InlineData("10:4 11:1", "10:4")]           // already read
        [InlineData("10:2 13:1", "10:2 13:1")]      // a gap is not bridged
        [InlineData("0:100 100:30", "0:100 100:30")] // joining would pass 119 registers
        [InlineData("0:250", "0:119 119:119 238:12")]
        public void CmdManageJoinsAndSplitsReads(string adds, string expected)
        {
            var q = new List<GetCmd>();
            foreach (string a in adds.Split(' '))
            {
                string[] p = a.Split(':');
                Modbus.cmdManage(q, int.Parse(p[0]), int.Parse(p[1]));
            }
            Assert.Equal(expected, string.Join(" ", q.Select(c => c.addr + ":" + c.size)));
        }

        // a reply of four registers read from 100
        [Theory]
        [InlineData(101, 2, 0x77665544L)]  // inside
        [InlineData(103, 2, null)]         // partly past the end
        [InlineData(99, 1, null)]          // before it
        public void AddrValueTakesOnlyParametersInsideTheReply(int addr, int size, long? expected)
        {
            var p = new ParaTab { addr = addr, valSize = size, get = ValueConversion.get(0, size) };
            bool found = Modbus.addrValue(p, 100, H("11 22 55 44 77 66 88 99"), out long val);
            Assert.Equal(expected.HasValue, found);
            Assert.Equal(expected ?? 0, val);
        }
    }
}
