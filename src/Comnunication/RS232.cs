/*
 * Wraps a SerialPort so callers can open, reconfigure, write to and read from a port. Received
 * bytes reach callers in one of two ways: the DataReceived handler accumulates them into the
 * public buffer, or Read drains them on demand into a caller's list. commDataRcve grows buffer on
 * each event and then invokes callback, so a consumer sets callback and takes or clears buffer.
 * Close clears both. Failures are reported by returning the exception message or by logging, not
 * by throwing.
 */
using System;
using System.Windows;
using System.IO.Ports;
using System.Collections.Generic;

namespace BeldeRio.Comnunication
{
    class RS232
    {
        SerialPort comm = new SerialPort();
        public byte[] buffer;

        public bool isOpen
        {
            get
            {
                return comm.IsOpen;
            }
        }

        public int bandrate
        {
            get
            {
                return comm.BaudRate;
            }
        }

        public delegate void Callback();
        public Callback callback;

        public string Open(string port, int baudRate)
        {
            // Uses 8 data bits, one stop bit and no parity.
            return Open(port, baudRate, 8, StopBits.One, Parity.None);
        }
        /// <summary>
        /// Port settings and the handler are applied only while the port is closed; on an open port
        /// only the baud rate can change, through ChangeSpeed.
        /// </summary>
        public string Open(string port, int baudRate, int dataBit, StopBits stopBit, Parity parity)
        {
            string ret;
            if (!comm.IsOpen)
            {
                try
                {
                    comm.PortName = port;
                    comm.BaudRate = baudRate;

                    comm.DataBits = dataBit;
                    comm.StopBits = stopBit;
                    comm.Parity = parity;

                    comm.DataReceived += new SerialDataReceivedEventHandler(commDataRcve);
                    comm.Open();
                    ret = "";
                }
                catch (System.Exception ex)
                {
                    Ini.WriteLog("RS232, Open: " + ex.Message + "\t" + DateTime.Now.ToString());
                    ret = ex.Message;
                }
            }
            else
            {
                ChangeSpeed(baudRate);
                return "";
            }
            return ret;
        }

        public void ChangeSpeed(int br)
        {
            // Reopens when the rate differs or the port is closed; br of 0 keeps the current rate,
            // so ChangeSpeed(0) on a closed port reopens it at its last rate.
            if (((br != 0) && (comm.BaudRate != br)) || comm.IsOpen == false)
            {
                if (br != 0)
                    comm.BaudRate = br;
                Close();
                Open(comm.PortName, comm.BaudRate);
            }
        }

        public void Close()
        {
            try 
            {
                if (comm.IsOpen) 
                    comm.Close();
                // Clearing buffer and callback drops unconsumed bytes and detaches the consumer,
                // so a reopened port starts with nothing held.
                buffer = null;
                callback = null;
            }
            catch (System.Exception ex) 
            {
                Ini.WriteLog("RS232, Close：" + ex.Message + "\t" + System.DateTime.Now.ToString());
            }
        }

        public string Write(byte[] buf)
        {
            try
            {
                comm.Write(buf, 0, buf.Length);
                return "";
            }
            catch (System.Exception ex)
            {
                Ini.WriteLog("RS232, Write: " + ex.Message + "\t" + System.DateTime.Now.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Takes only the bytes pending right now, without waiting; a read failure closes the port,
        /// which also clears buffer and callback.
        /// </summary>
        public void Read(List<byte> buffer)
        {
            try
            {
                int n = comm.BytesToRead;
                if (n > 0)
                {
                    byte[] temp = new byte[n];
                    comm.Read(temp, 0, n);
                    buffer.AddRange(temp); 
                }
            }
            catch (System.Exception ex) 
            {
                Close();
                Ini.WriteLog("RS232, Read: " + ex.Message + "\t" + System.DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a separate thread, so callback runs on that thread
        /// rather than the UI thread.
        /// </summary>
        private void commDataRcve(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                int n = comm.BytesToRead;
                if (n > 0)
                {
                    byte[] recv = null;
                    int start = 0;
                    // New bytes go after those already held: with 5 bytes held and 3 arriving,
                    // recv has 8 bytes and the read starts at index 5.
                    if (buffer != null)
                    {
                        start = buffer.Length;
                        recv = new byte[n + buffer.Length];
                        Array.Copy(buffer, recv, buffer.Length);
                        buffer = null;
                    }
                    else
                    {
                        recv = new byte[n];
                    }
                    comm.Read(recv, start, n);
                    buffer = recv;
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }
            
            catch(System.Exception ex)
            {
                // Exceptions in the handler are discarded without logging, unlike in the other
                // methods.
                ex.ToString();
            }
        }
    }
}
