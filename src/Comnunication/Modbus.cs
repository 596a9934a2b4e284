using System;
using System.Collections.Generic;

namespace BeldeRio.Comnunication
{
    /// <summary>
    /// Modbus RTU frames for the serial line: dev func data... crcLo crcHi.
    /// </summary>
    static class Modbus
    {
        public enum FunctionCode
        {
            READ_HOLD = 0x03            //读保持寄存器
        }

        /// <summary>
        /// ModbusCommand.read refuses more registers than this in one request.
        /// </summary>
        private const int MAX_READ = 119;

        /// <summary>
        /// Slave address for dataPack and dataFind (the firmware update); not ModbusCommand.addr.
        /// </summary>
        public static byte Addr { get; set; }

        /// <summary>
        /// CRC-16/MODBUS (init 0xFFFF, polynomial 0xA001 reflected) over d[start..end-1]. A frame
        /// carries it low byte first. "123456789" gives 0x4B37.
        /// </summary>
        public static ushort CRC(byte[] d, int start, int end)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < end; i++)
            {
                crc ^= d[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }

        /// <summary>
        /// Writes the CRC of frame[0..len-3] into the last two bytes, low byte first.
        /// </summary>
        private static byte[] addCRC(byte[] frame)
        {
            ushort crc = CRC(frame, 0, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        private static bool crcOK(byte[] frame, int len)
        {
            ushort crc = CRC(frame, 0, len - 2);
            return frame[len - 2] == (byte)crc && frame[len - 1] == (byte)(crc >> 8);
        }

        /// <summary>
        /// Read request: dev func regHi regLo lenHi lenLo crcLo crcHi.
        /// </summary>
        public static byte[] send(byte dev, byte func, ushort reg, ushort len)
        {
            byte[] frame = new byte[8];
            frame[0] = dev;
            frame[1] = func;
            frame[2] = (byte)(reg >> 8);
            frame[3] = (byte)reg;
            frame[4] = (byte)(len >> 8);
            frame[5] = (byte)len;
            return addCRC(frame);
        }

        /// <summary>
        /// Write multiple registers (0x10): dev 10 regHi regLo 00 n/2 n data... crcLo crcHi, where
        /// n is data.Length (2 for one register, 4 for two).
        /// </summary>
        public static byte[] send(byte dev, ushort reg, byte[] data)
        {
            byte[] frame = new byte[9 + data.Length];
            frame[0] = dev;
            frame[1] = 0x10;//写多个寄存器
            frame[2] = (byte)(reg >> 8);
            frame[3] = (byte)reg;
            frame[4] = (byte)((data.Length / 2) >> 8);
            frame[5] = (byte)(data.Length / 2);
            frame[6] = (byte)data.Length;
            Array.Copy(data, 0, frame, 7, data.Length);
            return addCRC(frame);
        }

        /// <summary>
        /// Checks reply, the answer to the request send.
        /// 0: reply starts with a complete valid reply; 1: a consistent beginning that is still
        /// short; 2: no reply (null or empty); 3: wrong slave, function, length or echo;
        /// 4: CRC error; 0x80 + code: exception reply with that code.
        /// </summary>
        public static int check(byte[] send, byte[] reply)
        {
            if (reply == null || reply.Length == 0)
                return 2;
            if (reply[0] != send[0])
                return 3;
            if (reply.Length < 2)
                return 1;

            int len;
            if (reply[1] == (send[1] | 0x80))//异常应答
            {
                if (reply.Length < 5)
                    return 1;
                if (!crcOK(reply, 5))
                    return 4;
                return 0x80 + reply[2];
            }
            if (reply[1] != send[1])
                return 3;
            if (send[1] == 0x03 || send[1] == 0x04)//读取命令：字节数 = 2 * 寄存器数
            {
                if (reply.Length < 3)
                    return 1;
                len = 2 * ((send[4] << 8) | send[5]);
                if (reply[2] != len)
                    return 3;
                len += 5;
            }
            else//写命令：回显寄存器地址和数量
            {
                len = 8;
                for (int i = 2; i < 6 && i < reply.Length; i++)
                {
                    if (reply[i] != send[i])
                        return 3;
                }
            }
            if (reply.Length < len)
                return 1;
            if (!crcOK(reply, len))
                return 4;
            return 0;
        }

        /// <summary>
        /// Addr func pdu... crcLo crcHi.
        /// </summary>
        public static byte[] dataPack(byte func, byte[] pdu)
        {
            byte[] frame = new byte[4 + pdu.Length];
            frame[0] = Addr;
            frame[1] = func;
            pdu.CopyTo(frame, 2);
            return addCRC(frame);
        }

        /// <summary>
        /// Returns the first complete frame from Addr at the head of rx, from its address byte
        /// through the CRC, and removes it from rx; null while none is complete. Bytes that cannot
        /// start such a frame are dropped. [1] is the function (0x80 set: exception, [2] its code).
        /// </summary>
        public static byte[] dataFind(List<byte> rx)
        {
            while (rx.Count > 0)
            {
                if (rx[0] != Addr)
                {
                    rx.RemoveAt(0);
                    continue;
                }
                if (rx.Count < 2)
                    return null;

                int len;
                byte func = rx[1];
                if ((func & 0x80) != 0)//异常应答
                {
                    len = 5;
                }
                else if (func >= 0x01 && func <= 0x04)//读取应答：带字节数
                {
                    if (rx.Count < 3)
                        return null;
                    len = 5 + rx[2];
                }
                else if (func == 0x05 || func == 0x06 || func == 0x0F || func == 0x10)//写应答
                {
                    len = 8;
                }
                else
                {
                    rx.RemoveAt(0);
                    continue;
                }
                if (rx.Count < len)
                    return null;

                byte[] frame = rx.GetRange(0, len).ToArray();
                if (crcOK(frame, len))
                {
                    rx.RemoveRange(0, len);
                    return frame;
                }
                rx.RemoveAt(0);
            }
            return null;
        }

        /// <summary>
        /// Adds the read of [addr, addr+valSize) to q. A range inside one entry adds nothing; a
        /// range that continues or overlaps the last entry joins it while the entry stays within
        /// MAX_READ registers; otherwise new entries of at most MAX_READ are added. Gaps are never
        /// bridged, so every entry reads only registers that were asked for.
        /// </summary>
        public static void cmdManage(List<GetCmd> q, int addr, int valSize)
        {
            foreach (GetCmd cmd in q)
            {
                if (cmd.addr <= addr && addr + valSize <= cmd.addr + cmd.size)
                    return;
            }
            if (q.Count > 0)
            {
                GetCmd last = q[q.Count - 1];
                int end = Math.Max(last.addr + last.size, addr + valSize);
                if (last.addr <= addr && addr <= last.addr + last.size && end - last.addr <= MAX_READ)
                {
                    last.size = end - last.addr;
                    return;
                }
            }
            while (valSize > 0)
            {
                int size = Math.Min(valSize, MAX_READ);
                q.Add(new GetCmd { addr = addr, size = size });
                addr += size;
                valSize -= size;
            }
        }

        /// <summary>
        /// True when p's registers lie inside the reply buf that starts at register regAddr; val is
        /// then p's decoded value, otherwise 0. Runs on the serial thread.
        /// </summary>
        public static bool addrValue(ParaTab p, int regAddr, byte[] buf, out long val)
        {
            val = 0;
            if (buf == null || p.addr < regAddr || p.addr + p.valSize > regAddr + buf.Length / 2)
                return false;
            byte[] data = new byte[p.valSize * 2];
            Array.Copy(buf, (p.addr - regAddr) * 2, data, 0, data.Length);
            val = p.get.convert(data);
            return true;
        }
    }
}
