using System;
using System.Collections.Generic;

namespace BeldeRio
{
    /// <summary>
    /// 1K XMODEM framing: type blockNo 255-blockNo data[packSize] crcHi crcLo.
    /// </summary>
    static class _1K_Xmodem
    {
        /// <summary>
        /// Pad byte for a short last block (CPMEOF).
        /// </summary>
        private const byte PAD = 0x1A;

        /// <summary>
        /// Removes and returns the next received byte ('C', ACK, NAK, CAN...); null when rx is empty.
        /// </summary>
        public static byte[] getAck(List<byte> rx)
        {
            if (rx.Count == 0)
                return null;
            byte[] ack = new byte[] { rx[0] };
            rx.RemoveAt(0);
            return ack;
        }

        /// <summary>
        /// Builds one block; block is padded to packSize and the CRC-16/XMODEM of the data area
        /// goes high byte first. blockNo is used as passed.
        /// </summary>
        public static byte[] dataPack(byte type, byte blockNo, byte[] block, int packSize)
        {
            byte[] frame = new byte[3 + packSize + 2];
            frame[0] = type;
            frame[1] = blockNo;
            frame[2] = (byte)(255 - blockNo);
            int n = Math.Min(block.Length, packSize);
            Array.Copy(block, 0, frame, 3, n);
            for (int i = 3 + n; i < 3 + packSize; i++)
            {
                frame[i] = PAD;
            }
            ushort crc = CRC(frame, 3, 3 + packSize);
            frame[3 + packSize] = (byte)(crc >> 8);
            frame[4 + packSize] = (byte)crc;
            return frame;
        }

        /// <summary>
        /// CRC-16/XMODEM (polynomial 0x1021, init 0) over d[start..end-1]; "123456789" gives 0x31C3.
        /// </summary>
        private static ushort CRC(byte[] d, int start, int end)
        {
            ushort crc = 0;
            for (int i = start; i < end; i++)
            {
                crc ^= (ushort)(d[i] << 8);
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ 0x1021);
                    else
                        crc <<= 1;
                }
            }
            return crc;
        }
    }
}
