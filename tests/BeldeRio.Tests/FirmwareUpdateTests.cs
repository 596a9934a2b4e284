using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static BeldeRio.Tests.ModbusTests;

namespace BeldeRio.Tests
{
    /// <summary>
    /// The serial firmware update: the file read by FWPackge, its blocks and their 1K XMODEM frames.
    /// </summary>
    public class FirmwareUpdateTests : IDisposable
    {
        private readonly string path = Path.GetTempFileName();

        public void Dispose() { File.Delete(path); }

        [Fact]
        public void BinSplitsTheFileIntoNumberedPaddedPacketsWithCrc()
        {
            File.WriteAllText(path, "123456789");
            var pack = new FWPackge(4);
            Assert.True(pack.bin(path, 1));
            Assert.Equal(9, pack.size);
            Assert.Equal("25f9e794323b453885f5181f1b624d0b", pack.MD5);
            Assert.Equal(new byte[1], pack.tab);
            // sequence high byte first, data, CRC-16/MODBUS low byte first; the short last packet
            // is filled with 0xFF and the CRC covers the fill too
            Assert.Equal(new[] { H("00 00 31 32 33 34 BA 30"), H("00 01 35 36 37 38 F8 04"), H("00 02 39 FF FF FF 3D 38") },
                pack.packge);
        }

        // as FirmwareUpdate: bin, then bin_Xmodem at the chosen block size; Xmodem sends
        // packge[id] for each id UpdateID finds, framed by dataPack at that size
        [Fact]
        public void XmodemUpdateSendsTheFileInBlocksAndPadsTheShortLast()
        {
            byte[] file = Enumerable.Range(0, 2100).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, file);
            var pack = new FWPackge(512);
            Assert.True(pack.bin(path, 1) && pack.bin_Xmodem(path, 1024));
            var sent = new List<byte[]>();
            while (!pack.UpdateID())
                sent.Add(pack.packge[pack.id]);
            Assert.Equal(new[] { 1024, 1024, 52 }, sent.Select(b => b.Length));
            Assert.Equal(file, sent.SelectMany(b => b));

            // STX, block number and its complement, the data filled with 0x1A, CRC-16/XMODEM high byte first
            Assert.Equal(H("02 02 FD").Concat(file.Skip(2048)).Concat(Enumerable.Repeat((byte)0x1A, 972)).Concat(H("FB 6E")),
                _1K_Xmodem.dataPack(2, 2, sent[2], 1024));
        }

        [Fact]
        public void XmodemFullBlockCarriesCrcHighByteFirst()
        {
            Assert.Equal(H("02 01 FE 31 32 33 34 35 36 37 38 39 31 C3"),
                _1K_Xmodem.dataPack(2, 1, H("31 32 33 34 35 36 37 38 39"), 9));
        }
    }
}
