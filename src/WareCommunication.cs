/*
 * Port contract used by the update window and RS232; callers treat an empty string from Open or
 * Write as success and any other text as the error.
 */
using System.Collections.Generic;
using System.IO.Ports;

namespace BeldeRio
{
    /// <summary>
    /// 通信抽象
    /// </summary>
    abstract class WareCommunication
    {
        abstract public bool isOpen();
        abstract public string Open();
        abstract public void Close();
        abstract public string Write(byte[] buf);
        abstract public void Read(List<byte> buffer);
        /// <summary>
        /// 获得通信状态消息
        /// </summary>
        public string CommMsg { get; set; }
    }
}
