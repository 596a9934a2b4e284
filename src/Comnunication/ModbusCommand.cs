/*
 * Runs one Modbus request at a time. read or write builds a frame for the device at addr and hands
 * it to Newsletter.commandAdd together with cmdAck, then stores the caller's delegate in getResult
 * or setResult. While either delegate is set, new requests return "Wait". cmdAck later passes the
 * outcome to the stored delegate and calls close to free the slot. All state is static, so every
 * caller shares one pending request and one counter.
 */
using System;
using System.IO.Ports;

namespace BeldeRio.Comnunication
{
    class ModbusCommand
    {
        public static byte addr { get; set; }
        static SetResult setResult = null;
        static GetDate getResult = null;
        /// <summary>
        /// Counts both busy calls in read and write and retries in cmdAck; close resets it to zero.
        /// </summary>
        static int cnt = 0;

        public delegate void GetDate(int result, int regAddr, byte[] buffer);

        public static void close()
        {
            setResult = null;
            getResult = null;
            cnt = 0;
        }

        /// <summary>
        /// Returns an empty string once the frame is queued, otherwise a message; len must be 1 to
        /// 119 registers.
        /// </summary>
        public static string read(GetDate fun, ushort regAddr, ushort len)
        {
            if (setResult == null && getResult == null)
            {
                if (0 < len && len < 120)
                {
                    byte[] send = Modbus.send(addr, (byte)Modbus.FunctionCode.READ_HOLD, regAddr, len);
                    if (Newsletter.commandAdd(NewsletterType.COMMUNICATION_WITH_BRASANEX, 2, cmdAck, send))
                    {
                        getResult = new GetDate(fun);
                        return "";
                    }
                    else return MsgTip.PortError;
                }
                else return "Para Err!!!";
            }
            else
            {
                // Starting from 0, the fifth call made while busy sees 4 > 3 and drops the pending
                // request, though it still returns "Wait".
                if (cnt++ > 3) close();
                return "Wait";
            }
        }

        public delegate void SetResult(int result);

        public static string write(SetResult fun, ushort regAddr, ushort value)
        {
            if (setResult == null && getResult == null)
            {
                byte[] data = new byte[2];
                // The value is split high byte first, so 0x1234 becomes { 0x12, 0x34 }.
                data[0] = (byte)(value >> 8);
                data[1] = (byte)value;
                byte[] send = Modbus.send(addr, regAddr, data);
                if (Newsletter.commandAdd(NewsletterType.COMMUNICATION_WITH_BRASANEX, 2, cmdAck, send) && fun != null)
                {
                    setResult = new SetResult(fun);
                    return "";
                }
                else return MsgTip.PortError;
            }
            else
            {
                if (cnt++ > 3) close();
                return "Wait";
            }
        }

        public static string write(SetResult fun, ushort regAddr, byte[] data)
        {
            if (setResult == null && getResult == null)
            {
                byte[] send = Modbus.send(addr, regAddr, data);
                if (Newsletter.commandAdd(NewsletterType.COMMUNICATION_WITH_BRASANEX, 2, cmdAck, send) && fun != null)
                {
                    setResult = new SetResult(fun);
                    return "";
                }
                else return MsgTip.PortError;
            }
            else
            {
                if (cnt++ > 3) close();
                return "Wait";
            }
        }

        /// <summary>
        /// When check returns 1 and cnt is still below 4, returning false leaves the request
        /// pending without calling back; every other outcome calls back and then closes.
        /// </summary>
        private static bool cmdAck(byte[] send, byte[] reply)
        {
            int ret = Modbus.check(send, reply);
            byte[] buf = null;
            int regAddr = 0;
            if (ret == 0)
            {
                if (reply[1] == 3 || reply[1] == 4)//读取命令
                {
                    // The register address is taken from bytes 2 and 3 of the sent frame, high
                    // byte first; reply[2] is the data byte count and the data starts at reply[3].
                    regAddr = (send[2] << 8) | send[3];
                    buf = new byte[reply[2]];
                    Array.Copy(reply, 3, buf, 0, buf.Length);
                }
            }
            else if (ret == 1)
            {
                if (cnt++ < 4)
                    return false;
            }
            // For writes and failed checks, buf stays null and regAddr stays 0.
            if (getResult != null)
            {
                getResult(ret, regAddr, buf);
            }
            else if(setResult != null)
            {
                setResult(ret);
            }
            close();
            return true;
        }
    }
}
