/*
 * Moves four-channel waveform data between a SciChart surface, shared sample lists and
 * comma-separated text, and guesses the encoding of text files. SaveWaveCSV writes a header of
 * axis titles and then one row per point. OpenWaveCSV reads such a file, checks or adopts the
 * header, and appends the columns to the WaveHelper lists. OpenWaveCSV1 loads a single column into
 * the FFTHelper lists. Both readers first call GetType(string), which scans the whole file to pick
 * an encoding. Failures are shown in a message box and logged through Ini.WriteLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;

namespace BeldeRio
{
    class Excel
    {
        /// <summary>
        /// The row count comes from series 0 alone. Each row takes X from series 0 and Y from
        /// series 0 to 3 at the same index. The chart therefore needs at least four series and four
        /// Y axes, and series 1 to 3 need at least as many points as series 0.
        /// </summary>
        public static void SaveWaveCSV(SciChartSurface chart, string fullPath)
        {
            try
            {
                FileInfo file = new FileInfo(fullPath);
                if (!file.Directory.Exists)
                {
                    file.Directory.Create();
                }

                FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("GBK"));

                string waveData = "";
                double count = chart.RenderableSeries[0].DataSeries.Count;

                string headStr = chart.XAxis.AxisTitle + ","
                    + chart.YAxes[0].AxisTitle + ","
                    + chart.YAxes[1].AxisTitle + ","
                    + chart.YAxes[2].AxisTitle + ","
                    + chart.YAxes[3].AxisTitle;

                sw.WriteLine(headStr);
                for (int i = 0; i < count; i++)
                {
                     waveData = chart.RenderableSeries[0].DataSeries.XValues[i]+ ","
                         + chart.RenderableSeries[0].DataSeries.YValues[i]+ ","
                         + chart.RenderableSeries[1].DataSeries.YValues[i] + ","
                         + chart.RenderableSeries[2].DataSeries.YValues[i] + ","
                         + chart.RenderableSeries[3].DataSeries.YValues[i];
                    sw.WriteLine(waveData);
                }

                sw.Close();
                fs.Close();
                sw.Dispose();
                fs.Dispose();
                MessageBox.Show(MsgTip.SaveSuccess + ": \r\n" + fullPath + "！");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Ini.WriteLog("SaveWaveCSV: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// The first line is treated as a header and checked against the chart. Each later line is
        /// split into five numbers and appended to WaveHelper.listX and listY1 to listY4. Those
        /// lists are not cleared here, so opening two files accumulates the points of both.
        /// </summary>
        public static void OpenWaveCSV(SciChartSurface chart, string filePath)
        {
            try
            {
                if (File.Exists(filePath) == false) return;

                Encoding lsencoding = GetType(filePath);
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs, lsencoding);
                string lineStr = "";
                string[] val = null;
                double count = 0;
                double titleRow = 1;

                List<List<double>> waveLists = new List<List<double>>() { WaveHelper.listX, WaveHelper.listY1, WaveHelper.listY2, WaveHelper.listY3, WaveHelper.listY4 };

                while ((lineStr = sr.ReadLine()) != null)
                {
                    count = count + 1;
                    if (count == titleRow)
                    {
                        // This is the expected header when the chart does not have four series:
                        // the X title and every Y-axis title joined by commas. For example, X
                        // "Time" with Y axes "A" and "B" gives "Time,A,B".
                        string headStr = chart.XAxis.AxisTitle + ",";
                        foreach (NumericAxis item in chart.YAxes)
                        {
                            headStr += item.AxisTitle + ",";
                        }
                        headStr = headStr.TrimEnd(',');

                        // With exactly four series the header is not compared. It must have five
                        // fields, and fields 1 onward become the Y-axis titles in axis order, so
                        // the chart needs no more than four Y axes.
                        if (chart.RenderableSeries.Count == 4)
                        {
                            val = lineStr.Split(',');
                            if(val.Length == 5)
                            {
                                int k = 0;
                                foreach (NumericAxis item in chart.YAxes)
                                {
                                    item.AxisTitle = val[k + 1];
                                    k++;
                                }
                            }
                            else
                            {
                                MessageBox.Show(MsgTip.ParaNotSame + ": " + lineStr + ";\r\n" + MsgTip.WaveCannotCompare + "!");
                                return;
                            }                            
                        }
                        else
                        {
                            if (lineStr.Equals(headStr) == false)
                            {
                                MessageBox.Show(MsgTip.ParaNotSame + ": " + lineStr + ";\r\n" + MsgTip.WaveCannotCompare + "!");
                                return;
                            }
                        }
                    }
                    if (count > titleRow)
                    {
                        val = lineStr.Split(',');
                        // For a line "0.5,1,2,3,4", k = 0 adds 0.5 to the X list and 1 to Y1. Then
                        // k = 1 to 3 add 2, 3 and 4 to Y2 to Y4. Any fields past the fifth are
                        // ignored.
                        for(int k=0; k<4; k++)
                        {
                            if(k == 0)
                            {
                                waveLists[0].Add(Convert.ToDouble(val[k]));
                            }
                            waveLists[k + 1].Add(Convert.ToDouble(val[k + 1]));
                        }
                    }
                    val = null;
                }

                sr.Close();
                fs.Close();
                sr.Dispose();
                fs.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Ini.WriteLog("OpenWaveCSV: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Loads a headerless single-signal file. Only the first comma-separated field of each line
        /// is kept, as a sample in FFTHelper.rawY1, with its line position as the X value.
        /// </summary>
        public static void OpenWaveCSV1(string filePath)
        {
            try
            {
                // The lists are emptied before the existence check, so a missing file leaves them
                // empty rather than holding the previous signal.
                FFTHelper.rawY1.Clear();
                FFTHelper.rawX.Clear();
                FFTHelper.listX.Clear();

                if (File.Exists(filePath) == false) return;

                Encoding lsencoding = GetType(filePath);
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs, lsencoding);
                string lineStr = "";
                string[] val = null;
                double count = 0;

                while ((lineStr = sr.ReadLine()) != null)
                {
                    count = count + 1;
                    val = lineStr.Split(',');
                    FFTHelper.rawY1.Add(Convert.ToDouble(val[0]));
                    // rawX counts lines from 1 and listX counts from 0. A three-line file gives
                    // rawX 1, 2, 3 and listX 0, 1, 2.
                    FFTHelper.rawX.Add(Convert.ToDouble(count));
                    FFTHelper.listX.Add(Convert.ToDouble(count - 1));
                }

                sr.Close();
                fs.Close();
                val = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Ini.WriteLog("OpenWaveCSV: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        // 根据给定的文件路径，获得文件的编码方式。
        public static Encoding GetType(string FILE_NAME)
        {
            try
            {
                // Opens a separate shared-read stream only for detection, so callers reopen the
                // file to read it. Any exception, including the one IsUTF8Bytes throws, is shown
                // and logged, and null is returned.
                FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Encoding r = GetType(fs);
                fs.Close();
                return r;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Ini.WriteLog("GetType: " + ex.Message + "\t" + DateTime.Now.ToString());
                return null;
            }
        }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns>文件的编码类型</returns>
        public static Encoding GetType(FileStream fs)
        {
            Encoding reVal = Encoding.Default;

            BinaryReader r = new BinaryReader(fs, Encoding.Default);
            int i;
            int.TryParse(fs.Length.ToString(), out i);
            byte[] ss = r.ReadBytes(i);
            // UTF-8 is chosen when every byte forms valid UTF-8, which includes plain ASCII text,
            // or when the file starts with the UTF-8 byte-order mark. Because it is tested first,
            // it wins over every later test.
            if (IsUTF8Bytes(ss) || (ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF))
            {
                reVal = Encoding.UTF8;
            }
            else if (ss[0] == 0xFE && ss[1] == 0xFF && ss[2] == 0x00)
            {
                reVal = Encoding.BigEndianUnicode;
            }
            else if (ss[0] == 0xFF && ss[1] == 0xFE && ss[2] == 0x41)
            {
                reVal = Encoding.Unicode;
            }
            else if ((ss[0] >= 0x81 && ss[0] <= 0xFE) && (ss[1] >= 0x40 && ss[1] <= 0xFE))
            {
                // Only the first two bytes are examined here, so a file that is not valid UTF-8
                // and whose first character is ASCII gets Encoding.Default.
                reVal = Encoding.GetEncoding("GBK");
            }
            else if ((ss[0] >= 0x81 && ss[0] <= 0xFE))
            {
                if ((ss[1] >= 0x40 && ss[1] <= 0x7e) || (ss[1] >= 0xa1 && ss[1] <= 0xfe))
                {
                    reVal = Encoding.GetEncoding("Big5");
                }
            }
            r.Close();
            return reVal;
        }

        /// <summary>
        /// Walks the bytes as UTF-8. charByteCounter is 1 between characters and otherwise counts
        /// the bytes still expected for the current character. Example: lead byte 0xE4 shifts to
        /// 0xC8 and then 0x90, both with the top bit set, and then to 0x20, which has it clear. The
        /// counter reaches 3, so the next two bytes must be continuation bytes.
        /// </summary>
        private static bool IsUTF8Bytes(byte[] data)
        {
            int charByteCounter = 1;　 //计算当前正分析的字符应还有的字节数　　　
            byte curByte; //当前分析的字节.　　　
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        //判断当前 　　　　　
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            // Assigning back into a byte truncates each shift to eight bits, so
                            // the loop adds one for every leading 1 bit after the first.
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXx 1110XXxx 11110Xxx 111110Xx 1111110x　　　　　　 
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    // Each continuation byte moves the counter one step back toward 1, which marks
                    // the character as complete.
                    charByteCounter--;
 　　　　　　 }
            }
            if (charByteCounter > 1)
            {
                // Ending inside a multi-byte character throws instead of returning false.
                // GetType(string) turns that into a message, a log entry and a null result.
                throw new Exception("非预期的byte格式");
            }
            return true;
        }
    }
}
