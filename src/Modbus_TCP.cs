using System;
using System.Collections.Generic;

namespace BeldeRio
{
    class Modbus_TCP
    {
        //ModBus_TCP: DEVICE_TAG =0    起始事务标志
        //ModBus_TCP: DEVICE_NO=0      协议标志
        //ModBus_TCP: 数据包数据长度
        //ModBus_TCP: DEVICE_ADDR=0    设备地址 modbus-tcp 与modbus设备号相反
        //ModBus_TCP: FUNCTION    功能码
        private UInt16 number;     //当前命令序号
        /// <summary>
        /// 协议标识符,发送和接收时应保持一致；
        /// </summary>
        public UInt16 deviceNO { get; set; }	
        /// <summary>
        /// 设备地址，发送和接收时应保持一致；
        /// </summary>
        public byte deviceAddr { get; set; }	//目标设备地址
        /// <summary>
        /// 要发送的功能码；
        /// </summary>
        public byte functionCode { get; set; }
        /// <summary>
        /// 构造函数，默认值为：deviceNO为1， deviceAddr为255
        /// </summary>
        public Modbus_TCP()
        {
            this.deviceNO = 1;
            //############ 广播地址： 设备ID ############
            this.deviceAddr = 255;
        }
        /// <summary>
        /// 构造函数，默认值为：deviceNO为1
        /// </summary>
        /// <param name="addr">目标设备地址</param>
        public Modbus_TCP(byte addr)
        {
            this.deviceNO = 1;
            //############ 广播地址： 设备ID ############
            this.deviceAddr = addr;
        }
        /// <summary>
        /// 设备命令打包： + 功能码
        /// </summary>
        /// <param name="function"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] dataPackge(byte function, byte[] data)
        {
            UInt16 lenData =(UInt16)(2 + data.Length);
            // A 6-byte header plus address, function and data; for example 4 data bytes give a
            // 12-byte frame.
            byte[] package = new byte[6 + lenData];
            StringHelper.U16ToByteBig(number, ref package, 0);
            StringHelper.U16ToByteBig(deviceNO, ref package, 2);
            StringHelper.U16ToByteBig(lenData, ref package, 4);
            package[6] = this.deviceAddr;
            package[7] = function;
            data.CopyTo(package, 8);
            this.functionCode = function;
            // Incremented after packing, so getAck matches replies against number-1; the value
            // wraps at 65535.
            number++;
            return package;
        }

        public byte[] getAck(List<byte> buffer)
        {
            // At least 9 bytes are needed: the 8-byte header plus one byte beyond it.
            if (8 < buffer.Count)
            {
                byte[] HEAD = new byte[9];
                buffer.CopyTo(0,HEAD, 0, 9);
                // A reply must match the last sent sequence number (number-1), the device address
                // and the function code.
                if (((UInt16)(number - 1) == StringHelper.ByteToU16Big(HEAD, 0)) &&
                    deviceAddr == HEAD[6] && functionCode == HEAD[7])
                {//校验功能ID和目标设备地址：
                    // The length field counts address, function and data, so the full frame is
                    // that length plus 6.
                    UInt16 lenData = (UInt16)(StringHelper.ByteToU16Big(HEAD, 4) + 6);
                    if (lenData <= buffer.Count)
                    {//数据实际包 达到了！
                        // Returns the bytes after the 8-byte header and removes the whole frame
                        // from the buffer.
                        HEAD = new byte[lenData-8];
                        buffer.CopyTo(8, HEAD, 0, HEAD.Length);
                        buffer.RemoveRange(0, lenData);
                        return HEAD;
                    }//else 未接收完整
                    // The frame is incomplete; the buffer is kept so later reads can complete it.
                    return null;
                }
                else//出错：丢弃首字节
                    buffer.RemoveRange(0, 1);
            }
            return null;
        }
    }
}
