using System.Collections.Generic;
using System.Linq;
using Xunit;
using static BeldeRio.Tests.ModbusTests;

namespace BeldeRio.Tests
{
    /// <summary>
    /// Frames of the firmware transfers: Modbus_TCP to the data logger, 1K XMODEM on the serial port.
    /// </summary>
    public class FramingTests
    {
        [Fact]
        public void ModbusTcpFramesCountTheirSequence()
        {
            var tcp = new Modbus_TCP();
            Assert.Equal(H("00 00 00 01 00 06 FF 21 01 02 03 04"), tcp.dataPackge(0x21, new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(H("00 01 00 01 00 03 FF 25 00"), tcp.dataPackge(0x25, new byte[] { 0 }));
        }

        [Fact]
        public void ModbusTcpGetAckSkipsAForeignSequenceAndWaitsForTheRest()
        {
            var tcp = new Modbus_TCP();
            tcp.dataPackge(0x25, new byte[] { 0 });
            tcp.dataPackge(0x25, new byte[] { 0 });
            byte[] foreign = H("00 00 00 01 00 04 FF 25 00 01");
            byte[] reply = H("00 01 00 01 00 04 FF 25 00 01");
            var rx = foreign.Concat(reply.Take(9)).ToList();
            for (int i = 0; i < 20; i++)
                Assert.Null(tcp.getAck(rx));
            Assert.Equal(reply.Take(9), rx);
            rx.Add(reply[9]);
            Assert.Equal(new byte[] { 0, 1 }, tcp.getAck(rx));
            Assert.Empty(rx);
        }

        [Fact]
        public void XmodemBlockIsPaddedAndCarriesCrcHighByteFirst()
        {
            Assert.Equal(H("02 01 FE 31 32 33 34 35 36 37 38 39 31 C3"),
                _1K_Xmodem.dataPack(2, 1, H("31 32 33 34 35 36 37 38 39"), 9));
            Assert.Equal(H("02 00 FF 31 32 33 34 1A 1A 1A 1A 1A 94 E0"),
                _1K_Xmodem.dataPack(2, 0, H("31 32 33 34"), 9));
        }

        [Fact]
        public void XmodemGetAckTakesOneByteAtATime()
        {
            var rx = new List<byte> { 0x43, 0x06 };
            Assert.Equal(new byte[] { 0x43 }, _1K_Xmodem.getAck(rx));
            Assert.Equal(new byte[] { 0x06 }, _1K_Xmodem.getAck(rx));
            Assert.Null(_1K_Xmodem.getAck(rx));
        }
    }
}
