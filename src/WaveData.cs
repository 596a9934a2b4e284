using System;
using System.Collections.Generic;
using System.Windows.Threading;
using BeldeRio.Comnunication;

namespace BeldeRio.Communication
{
    /// <summary>
    /// Sampling engine of the oscilloscope page. Config and Control queue register writes, and
    /// while a capture runs the sample buffer is read over and over; all requests go out one at a
    /// time from this class's own timer, through ModbusCommand. Replies arrive on the serial
    /// thread and are decoded into Ch_Data, which SyncData hands to the page.
    ///
    /// Protocol assumed (check the registers below against the drive's register table):
    /// - write each channel's CH_Select.number to its selection register, 0 for a channel not in
    ///   use, then the divisor; write the mode to the control register to start or stop;
    /// - a read from WAVE_DATA_ADDR returns the number of new whole samples in its first register,
    ///   followed by those samples. Each sample holds the channels in use in order ch1..ch4, each
    ///   1 or 2 registers (CH_Select.size), 2-register values low word first. Samples read are
    ///   gone from the drive's buffer.
    /// </summary>
    public class WaveData
    {
        private const ushort WAVE_CH1_ADDR = 0x2F00;     // drive register: channel 1 selection
        private const ushort WAVE_CH2_ADDR = 0x2F01;     // drive register: channel 2 selection
        private const ushort WAVE_CH3_ADDR = 0x2F02;     // drive register: channel 3 selection
        private const ushort WAVE_CH4_ADDR = 0x2F03;     // drive register: channel 4 selection
        private const ushort WAVE_DIVISOR_ADDR = 0x2F04; // drive register: one sample every divisor x SampleTime
        private const ushort WAVE_CONTROL_ADDR = 0x2F05; // drive register: 0 stop, 1 continuous, 2 single
        private const ushort WAVE_DATA_ADDR = 0x2F10;    // drive register: new sample count, then the sample buffer

        private const int MAX_READ = 119;   // ModbusCommand.read takes at most 119 registers
        private const int TICK_MS = 20;     // 定时器周期

        private DispatcherTimer Timer;
        private List<KeyValuePair<ushort, ushort>> sendCommand = new List<KeyValuePair<ushort, ushort>>();
        private CH_Select[] channels = new CH_Select[4];
        private int divisor = 1;
        private bool polling;               // 采样中：Control(1/2) 到 Control(0)
        private volatile bool busy;         // our request waits for its reply
        private int busyTicks;
        private int run;                    // raised at each Control, so replies of an older run are dropped
        private long sampleIndex;
        private List<Ch_Data> received = new List<Ch_Data>();
        private object sync = new object();

        public WaveData()
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromMilliseconds(TICK_MS);
            Timer.Tick += tick;
        }

        /// <summary>
        /// The samples decoded since the last call, oldest first; an empty array when none came.
        /// </summary>
        public Ch_Data[] SyncData()
        {
            lock (sync)
            {
                Ch_Data[] data = received.ToArray();
                received.Clear();
                return data;
            }
        }

        /// <summary>
        /// Queues the channel selections and the divisor.
        /// </summary>
        public void Config(int divisor, CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            this.divisor = divisor;
            channels = new CH_Select[] { ch1, ch2, ch3, ch4 };
            ushort[] addr = { WAVE_CH1_ADDR, WAVE_CH2_ADDR, WAVE_CH3_ADDR, WAVE_CH4_ADDR };
            for (int i = 0; i < 4; i++)
            {
                ushort number = width(channels[i]) > 0 ? (ushort)channels[i].number : (ushort)0;
                sendCommand.Add(new KeyValuePair<ushort, ushort>(addr[i], number));
            }
            sendCommand.Add(new KeyValuePair<ushort, ushort>(WAVE_DIVISOR_ADDR, (ushort)divisor));
            Timer.Start();
        }

        /// <summary>
        /// 0 stop, 1 continuous, 2 single. A start clears old samples and restarts x at 0; reads
        /// begin once the queued writes have gone out.
        /// </summary>
        public void Control(int mode)
        {
            lock (sync)
            {
                run++;
                received.Clear();
                sampleIndex = 0;
            }
            polling = mode != 0;
            sendCommand.Add(new KeyValuePair<ushort, ushort>(WAVE_CONTROL_ADDR, (ushort)mode));
            Timer.Start();
        }

        /// <summary>
        /// The smallest divisor for these channels, 1 to 255. Assumes one poll every TICK_MS plus
        /// the time of its frames on the wire (8 bytes out, 5 + 2 per register back, 10 bits a
        /// byte at the port's baud rate), each poll carrying as many whole samples as fit in one
        /// read; the drive must not sample faster than that.
        /// </summary>
        public byte freqMinValue(CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            int w = width(ch1) + width(ch2) + width(ch3) + width(ch4);
            if (w == 0)
            {
                return 1;
            }
            int n = perRead(w);
            double pollMs = TICK_MS + (8 + 5 + 2 * (1 + n * w)) * 10 * 1000.0 / Newsletter.com.bandrate;
            double min = Math.Ceiling(pollMs / (n * RunWave.SampleTime));
            return (byte)Math.Max(1, Math.Min(255, min));
        }

        /// <summary>
        /// Sends one request per tick: queued writes first, then a buffer read while sampling. The
        /// timer is stopped during the request and stays stopped when nothing is left to send.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();
            // 等待应答，约1秒无应答则放弃
            if (busy && ++busyTicks < 1000 / TICK_MS)
            {
                Timer.Start();
                return;
            }
            busy = false;
            busyTicks = 0;
            if (!Newsletter.state)
            {
                sendCommand.Clear();
                polling = false;
                return;
            }

            string ret;
            busy = true;
            ModbusCommand.addr = (byte)RunWave.curDeviceAddress;
            if (sendCommand.Count > 0)
            {
                ret = ModbusCommand.write(setResult, sendCommand[0].Key, sendCommand[0].Value);
                if (ret != "Wait")
                {
                    sendCommand.RemoveAt(0);
                }
            }
            else if (polling)
            {
                int myRun = run;
                CH_Select[] ch = channels;
                int w = width(ch[0]) + width(ch[1]) + width(ch[2]) + width(ch[3]);
                int len = 1 + perRead(w) * w;
                ret = ModbusCommand.read((result, regAddr, buffer) => getResult(myRun, ch, result, regAddr, buffer, len), WAVE_DATA_ADDR, (ushort)len);
            }
            else
            {
                busy = false;
                return;
            }
            if (ret != "")
            {
                busy = false;
            }
            Timer.Start();
        }

        private void setResult(int result)
        {
            busy = false;
        }

        /// <summary>
        /// Runs on the serial thread. Decodes the samples of one buffer read of len registers; a
        /// reply to another window's request can arrive here too, and is dropped.
        /// </summary>
        private void getResult(int myRun, CH_Select[] ch, int result, int regAddr, byte[] buffer, int len)
        {
            busy = false;
            if (result != 0 || regAddr != WAVE_DATA_ADDR || buffer == null || buffer.Length != 2 * len)
            {
                return;
            }
            int w = width(ch[0]) + width(ch[1]) + width(ch[2]) + width(ch[3]);
            int count = Math.Min((buffer[0] << 8) | buffer[1], perRead(w));
            lock (sync)
            {
                if (myRun != run)
                {
                    return;
                }
                int p = 2;
                for (int i = 0; i < count; i++)
                {
                    Ch_Data data = new Ch_Data();
                    data.x = sampleIndex++ * divisor * RunWave.SampleTime;
                    data.ch1 = value(ch[0], buffer, ref p);
                    data.ch2 = value(ch[1], buffer, ref p);
                    data.ch3 = value(ch[2], buffer, ref p);
                    data.ch4 = value(ch[3], buffer, ref p);
                    received.Add(data);
                }
            }
        }

        /// <summary>
        /// Registers the channel takes in a sample: 0 when not in use, else 2 for size 2 and 1
        /// otherwise.
        /// </summary>
        private static int width(CH_Select ch)
        {
            if (ch == null || !ch.used)
            {
                return 0;
            }
            return ch.size == 2 ? 2 : 1;
        }

        /// <summary>
        /// Whole samples that fit in one read after the count register.
        /// </summary>
        private static int perRead(int w)
        {
            return w == 0 ? MAX_READ - 1 : (MAX_READ - 1) / w;
        }

        /// <summary>
        /// Raw value (decoded as parameters are, by ValueConversion) times coefficient. The sign
        /// column is taken as signed when it reads "1", "true" or starts with "s", and so is a
        /// channel whose min is below 0.
        /// </summary>
        private static double value(CH_Select ch, byte[] buf, ref int p)
        {
            int w = width(ch);
            if (w == 0)
            {
                return 0;
            }
            string s = (ch.sign ?? "").Trim().ToLower();
            bool signed = s == "1" || s == "true" || s.StartsWith("s") || ch.min < 0;
            byte[] raw = new byte[2 * w];
            Array.Copy(buf, p, raw, 0, raw.Length);
            p += raw.Length;
            return ValueConversion.get(signed ? -1 : 0, w).convert(raw) * ch.coefficient;
        }
    }
}
