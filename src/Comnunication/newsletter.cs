/*
 * Sends byte commands over one serial port through a static queue shared by the whole program,
 * with one command in flight at a time. open connects the port, routes incoming data to
 * dataProcess and prepares a 0.1 s timer. commandAdd queues a command with its timeout and reply
 * callback, and starts the timer. A reply or a timeout runs the current command's callback, and
 * commandSend then pops the next queue head and writes it. close, closeNoCallback and commandClear
 * drop the queue, but only close tells the in-flight command that it was aborted.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Threading;

namespace BeldeRio.Comnunication
{
    class Newsletter
    {
        /// <summary>
        /// Returns true when reply completes the exchange for send; the queue then moves on. It is
        /// also called with reply null when close aborts the current command.
        /// </summary>
        public delegate bool Callback(byte[] send, byte[] reply);

        /// <summary>
        /// Pending commands; index 0 is the next one written.
        /// </summary>
        private static List<CommandBuf> command = new List<CommandBuf>();
        private static DispatcherTimer Timer = null;
        /// <summary>
        /// Ticks counted since currentCmd was written; commandSend resets it to 0.
        /// </summary>
        private static int overtime = 0;
        public static RS232 com = new RS232();
        /// <summary>
        /// Command written and waiting for its reply; null means the queue is idle.
        /// </summary>
        private static CommandBuf currentCmd = null;
        public static bool state { get { return com.isOpen; } }


        public static String open(PortPara cfg)
        {
            String ret = com.Open(cfg.port, cfg.bandrate, cfg.dataBit, cfg.stopBit, cfg.parity);
            // Incoming serial data runs dataProcess, which offers com.buffer to the current
            // command's callback.
            com.callback = new RS232.Callback(dataProcess);
            // The timer is created stopped; commandAdd starts it once there is work.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            return ret;
        }
        public static int commandCount()
        {
            return command.Count;
        }
        public static void close()
        {
            com.Close();
            overtime = 0;
            command.Clear();
            if (Timer != null){
                Timer.Stop();
                Timer = null;
            }

            if (currentCmd != null && currentCmd.callBack != null){
                currentCmd.callBack(currentCmd.buffer, null);
            }

            currentCmd = null;
            ModbusCommand.close();
        }
        public static void closeNoCallback()
        {
            com.Close();
            overtime = 0;
            command.Clear();
            if (Timer != null){
                Timer.Stop();
                Timer = null;
            }
            currentCmd = null;
            ModbusCommand.close();
        }

        public static bool commandAdd(byte level, UInt32 overTime, Callback ack, byte[] send)
        {
            if (com.isOpen){
                // Commands of this level go to the back of the queue, and every other level goes
                // to the front. A later urgent command is therefore written before earlier routine
                // ones, though never ahead of the one already in flight.
                if (level == NewsletterType.COMMUNICATION_WITH_BRASANEX){
                    command.Add(new CommandBuf() { buffer = send, callBack = ack, overTime = overTime });
                }else{
                    command.Insert(0, new CommandBuf() { buffer = send, callBack = ack, overTime = overTime });
                }
                // With nothing in flight the command is written at once; otherwise it waits until
                // dataProcess or tick advances the queue.
                if (currentCmd == null){
                    commandSend();
                }
                Timer.Start();
                return true;
            }else{
                // While the port is closed nothing is queued and the caller gets false.
                MessageBox.Show(MsgTip.NonDisconnect);
                return false;
            }
        }

        /// <summary>
        /// Drops queued and in-flight commands without any callback and discards received bytes,
        /// but leaves the port and timer alone. The next tick then finds nothing to send and stops
        /// the timer.
        /// </summary>
        public static void commandClear()
        {
            command.Clear();
            currentCmd = null;
            if (com != null)
            {
                com.buffer = null;
            }
        }

        private static void tick(object sender, EventArgs e)
        {
            // When idle, try to send, and stop the timer once the queue is empty so it does not
            // tick without work.
            if (currentCmd == null){
                commandSend();
                if (currentCmd == null && Timer != null){
                    Timer.Stop();
                }
            }else if (++overtime > currentCmd.overTime){
                // A callback that accepts the timeout has dataProcess send the next command
                // already; only a command still standing is moved on from here, and its partial
                // reply is dropped so the next command's callback does not see it.
                CommandBuf timedOut = currentCmd;
                // overTime counts 0.1 s ticks. With overTime 5, the sixth tick without an accepted
                // reply (about 0.6 s) reaches this point, and the callback sees whatever
                // com.buffer holds, possibly null.
                dataProcess();
                if (currentCmd == timedOut){
                    com.buffer = null;
                    commandSend();
                }
            }
        }

        /// <summary>
        /// Runs on each serial callback and on timeout. A false return keeps the command waiting so
        /// that later data is offered again. A command without a callback only moves on through the
        /// timeout path in tick.
        /// </summary>
        private static void dataProcess()
        {
            if (currentCmd != null && currentCmd.callBack != null){
                if (currentCmd.callBack(currentCmd.buffer, com.buffer)){
                    overtime = 0;
                    com.buffer = null;
                    commandSend();
                }
            }
        }

        /// <summary>
        /// Resets the timeout count, pops the queue head into currentCmd and writes it. An empty
        /// queue leaves currentCmd null, which marks the queue idle.
        /// </summary>
        private static void commandSend()
        {
            overtime = 0;
            if (command.Count > 0){
                currentCmd = command[0];
                command.RemoveAt(0);
                com.Write(currentCmd.buffer);
            }else{
                currentCmd = null;
            }
        }
    }

    /// <summary>
    /// One queued exchange: the bytes to write, the callback that judges replies, and the timeout
    /// in 0.1 s ticks.
    /// </summary>
    class CommandBuf
    {
        public Newsletter.Callback callBack { get; set; }
        public byte[] buffer { get; set; }
        public UInt32 overTime { get; set; }
    }


}
