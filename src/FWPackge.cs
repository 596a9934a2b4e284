/*
 * Reads a firmware image into memory and cuts it into numbered packets held in packge, with tab as
 * a bitmap of one bit per packet. bin builds framed packets of packSize + 4 bytes: a two-byte
 * sequence number, the payload padded with 255, and a two-byte CRC. It also sets size and MD5.
 * bin_Xmodem instead stores bare slices of a caller-given size and leaves MD5 as it was. UpdateID
 * walks tab from the cursor id to hand out each packet whose bit is still clear, so one of the two
 * packing methods must run before it; IDClearn rewinds the cursor and Dispose drops the list and
 * bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace BeldeRio
{
    /// <summary>
    /// 固件更新包结构
    /// </summary>
    class FWPackge
    {
        /// <summary>
        /// Payload bytes per packet for bin only; fixed by the constructor and not used by
        /// bin_Xmodem.
        /// </summary>
        public ushort packSize { get; private set; }
        public int size { get; private set; }
        public string MD5 { get; private set; }
        #region 打包、压缩、存储
        /// <summary>
        /// 指令打包后的数据；
        /// </summary>
        public List<byte[]> packge { get; private set; }
        /// <summary>
        /// 压缩后数据表示；
        /// </summary>
        public byte[] tab { get; set; }
        /// <summary>
        /// 压缩后的数据下标位置；
        /// </summary>
        public int id { get; private set; }
        /// <summary>
        /// 构造函数：包大小，以及打包缓存
        /// </summary>
        /// <param name="packgeSize"></param>
        public FWPackge(ushort packgeSize)
        {
            this.packSize = packgeSize;
            // The cursor starts at packet 0, so the first UpdateID call looks at the first packet.
            IDClearn();
        }
        /// <summary>
        /// 下标位置值归0；
        /// </summary>
        public void IDClearn()
        {
            id = 0;
        }
        /// <summary>
        /// 文件->二进制文件打开打包；
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="type">功能码</param>
        /// <returns></returns>
        public bool bin(string path, byte type)
        {
            try
            {
                // The file is opened with FileShare.ReadWrite so it can be read while another
                // program has it open for writing; any exception from here on, a missing file
                // included, makes bin return false.
                FileStream FileStream1 = new FileStream(path,FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader BinaryReader1= new BinaryReader(FileStream1);
                //文件字节转换
                byte[] fileBin = new byte[FileStream1.Length];
                BinaryReader1.Read(fileBin, 0, fileBin.Length);
                BinaryReader1.Close();
                FileStream1.Close();

                this.size = fileBin.Length;//原文件大小
                //获取MD5
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                if(type == 0)//控制板
                {
                    // For type 0 the hash covers the file from byte 48 on and must equal the 32
                    // characters StringHelper.ByteToString reads from offset 5; a mismatch returns
                    // false before any packet is built.
                    MD5 = StringHelper.HexToString(md5.ComputeHash(fileBin, 48, fileBin.Length - 48));
                    if (this.MD5 != StringHelper.ByteToString(fileBin, 5, 32))//比较bin中的md5是否正确
                        return false;
                }
                // Every path that reaches this line leaves MD5 holding the hash of the whole file,
                // which is the value UpdateReady reports.
                MD5 = StringHelper.HexToString(md5.ComputeHash(fileBin));
                
                //判断内存是否满足
                int lenPerSize = fileBin.Length / packSize + ((fileBin.Length % packSize) > 0 ? 1 : 0);
                packge = new List<byte[]>(lenPerSize);
                //建立数据压缩表示0:没有压缩这个数据包1：压缩了数据包
                int zipTabSize = (lenPerSize >> 3) + ((lenPerSize & 0x07) > 0 ? 1 : 0);
                this.tab = Enumerable.Repeat<byte>(0, zipTabSize).ToArray();
                byte[] data = null;
                ushort crc = 0;
                int index = 0;//个数包中数据下标索引（防止数据超长问题）
                for (int i = 0; i < fileBin.Length; i += packSize)
                {
                    // Only the last chunk can be short. Its buffer starts filled with 255 so the
                    // unused payload tail keeps that value, and index shrinks to the bytes left,
                    // e.g. 1300 - 1024 = 276.
                    if ((i + packSize) > fileBin.Length)//个数常数出现
                    {
                        data = Enumerable.Repeat<byte>(255, packSize + 4).ToArray();
                        index = fileBin.Length - i;
                    }
                    else
                    {
                        data = new byte[packSize + 4];
                        index = packSize;
                    }
                    // The sequence number is the list count before Add, so packets are numbered 0,
                    // 1, 2 in file order.
                    StringHelper.U16ToByteBig((ushort)packge.Count, ref data, 0);//当前索引+2字节序号
                    Array.Copy(fileBin, i, data, 2, index);
                    // Comnunication.Modbus.CRC is called with the arguments 2 and packSize + 2,
                    // and the result fills the last two bytes, right after the payload.
                    crc = Comnunication.Modbus.CRC(data, 2, packSize + 2);
                    StringHelper.U16ToByteSmall(crc, ref data, packSize + 2);
                    packge.Add(data);
                }
                data = null;
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// 更新未发送数据的ID
        /// </summary>
        /// <returns></returns>
        public bool UpdateID()
        {
            // Returns false with id on a packet whose bit it has just set, meaning that packet
            // must be sent. id is not advanced, so the next call sees the bit set and moves on; it
            // returns true once id reaches packge.Count.
            while (id < packge.Count)
            {
                // This tests bit id & 7 of byte id >> 3: for id 10 that is byte 1 with mask 1 << 2
                // = 4.
                if ((tab[id >> 3] & (1 << (id & 0X07))) == 0)
                {
                    tab[id >> 3] = (byte)(tab[id >> 3] | (1 << (id & 0X07)));
                    return false;///不是压缩态，需要进行传输
                }
                id += 1;//是压缩态
            }
            return true;//当前处于压缩态或已经结束
        }
        #endregion
        /// <summary>
        /// Xmodem传输协议时，
        /// </summary>
        /// <param name="path"></param>
        /// <param name="packSize"></param>
        /// <returns></returns>
        public bool bin_Xmodem(string path, int packSize)
        {
            try
            {
                FileStream FileStream1 = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BinaryReader BinaryReader1 = new BinaryReader(FileStream1);
                //文件字节转换
                byte[] fileBin = new byte[FileStream1.Length];
                BinaryReader1.Read(fileBin, 0, fileBin.Length);
                BinaryReader1.Close();
                FileStream1.Close();
                // This replaces any list and bitmap built by bin; size is set again, but MD5 keeps
                // the value from the last bin call.
                this.size = fileBin.Length;//原文件大小
                // Same rounding as in bin but with the caller's size: 5000 bytes at 2048 gives 2 +
                // 1 = 3 slices.
                int lenPerSize = fileBin.Length / packSize + ((fileBin.Length % packSize) > 0 ? 1 : 0);
                packge = new List<byte[]>(lenPerSize);
                int zipTabSize = (lenPerSize >> 3) + ((lenPerSize & 0x07) > 0 ? 1 : 0);
                this.tab = Enumerable.Repeat<byte>(0, zipTabSize).ToArray();
                byte[] data = null;
                for (int i = 0; i < fileBin.Length; i += packSize)
                {
                    if ((i + packSize) > fileBin.Length)//个数常数出现
                    {
                        // The last slice is sized to the bytes left, with no padding, header or
                        // CRC.
                        data = new byte[fileBin.Length - i];
                    }
                    else
                    {
                        data = new byte[packSize];
                    }
                    Array.Copy(fileBin, i, data, 0, data.Length);
                    packge.Add(data);
                }
                data = null;
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// 对象扫除
        /// </summary>
        public void Dispose()
        {
            // Only the buffers are released; id, size and MD5 keep their values.
            packge = null;
            tab = null;
        }
    }
}
