/*
 * A serial-port implementation of WareCommunication that wraps one SerialPort set up with a port
 * name and baud rate. Open and Write return an empty string on success or the exception message on
 * failure. Read appends whatever bytes are waiting to the caller's list without waiting for more.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace BeldeRio
{
    class RS232 : WareCommunication
    {
        private SerialPort comm;//通信端口
        /// <summary>
        /// 通信端口波特率设置:波特率 则重新打开；
        /// </summary>
        /// <param name="br">波特率值</param>
        public void bandRateChange(int br)
        {
            // A rate of 0, or the current rate, leaves the port alone; a new rate such as 115200
            // is set and the port is reopened.
            if (0 != br && comm.BaudRate != br)
            {
                comm.BaudRate = br;
                Close();
                Open();
            }
        }

        /// <summary>
        /// 构造函数：串口号和波特率
        /// </summary>
        /// <param name="port">串口号</param>
        /// <param name="bandrate">波特率</param>
        public RS232(string port, string bandrate)
        {
            if (null != comm)//对象已存在
            {
                comm.Dispose();
            }
            comm = new SerialPort();
            comm.PortName = port;
            // int.Parse throws for non-numeric baud text, so a bad value makes the constructor
            // throw.
            comm.BaudRate = int.Parse(bandrate);
        }

        public override bool isOpen()
        {
            if (comm.IsOpen)
                return true;
            else
                return false;
        }

        public override string Open()
        {
            // A port that is already open counts as success.
            if (!comm.IsOpen)
            {
                try
                {
                    comm.Open();
                    return "";
                }
                catch (Exception er)
                {
                    return er.Message;
                }
            }
            return "";
        }

        public override void Close()
        {
            if (comm.IsOpen)
            {
                comm.Close();
            }
            return;
        }

        public override string Write(byte[] buf) 
        {
            try {
                comm.Write(buf, 0, buf.Length);
                return "";
            }catch(Exception er){
                Ini.WriteLog(er.Message + "\t" + DateTime.Now.ToString());
                return er.Message;
            }
        }

        public override void Read(List<byte> buffer)
        {
            try
            {
                // Only the bytes already received are taken, so a reply may arrive over several
                // calls; the list keeps growing until the caller removes bytes from it.
                int rSize = comm.BytesToRead;
                if (rSize > 0)
                {
                    byte[] receiveBuf = new byte[rSize];
                    comm.Read(receiveBuf, 0, rSize);
                    buffer.AddRange(receiveBuf);
                }
            }
            catch (Exception er)
            {
                // Read errors are logged and nothing is appended to the list.
                Ini.WriteLog(er.Message + "\t" + DateTime.Now.ToString());
            }
        }
    }
}
