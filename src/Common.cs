/*
 * Static helpers shared by the application. They cover parsing that falls back to 0, several
 * rounding rules, a sorted list of chart axis intervals around a middle value, conversion of a
 * System.Drawing bitmap to a frozen WPF image, emptying a folder, and two statistics (a
 * least-squares slope and a root mean square). Any helper that takes an object calls ToString on
 * it, so a null argument throws.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace BeldeRio
{
    public static class Common
    {
        public static string Name_Lang = "";

        #region 计算数值的有效位数
        /// <summary>
        /// Counts digits in the truncated integer part: 123.9 gives 3, -45 gives 2, and any value
        /// between -1 and 1 gives 0.
        /// </summary>
        public static int len(double d)
        {
            int count = 0;
            for (int dd = (int)d; (Math.Abs(dd) % 10 > 0) || (dd / 10 != 0); dd /= 10)
            {
                count++;
            }
            return count;
        }
        #endregion

        #region 字符串转整形、浮点型
        /// <summary>
        /// Returns 0 for text that is not a whole number, so "12.5" and "" both give 0, and callers
        /// cannot tell 0 from a parse failure.
        /// </summary>
        public static int ToInt(object val)
        {
            int res = 0;
            int.TryParse(val.ToString(), out res);
            return res;
        }

        public static double ToDouble(object val)
        {
            double res = 0;
            double.TryParse(val.ToString(), out res);
            return res;
        }
        #endregion

        #region 自定义四舍五入
        /// <summary>
        /// Values of 10 or more round to whole numbers, values from 1 up to 10 round to one
        /// decimal, and lower values round to two (3.456 gives 3.5, 0.3333 gives 0.33).
        /// Math.Round's default sends midpoints to the even neighbour, so 12.5 gives 12. The final
        /// else is reached only by NaN.
        /// </summary>
        public static double RoundToCmb(double val)
        {
            if (val >= 10)
            {
                return (Math.Round(val));
            }
            else if (val < 10 && val >= 1)
            {
                return (Math.Round(val, 1));
            }
            else if (val < 1)
            {
                return (Math.Round(val, 2));
            }
            else
            {
                return (Math.Round(val, 2));
            }
        }

        /// <summary>
        /// Parses and rounds to 3 decimals; unparsable input gives 0.
        /// </summary>
        public static double Round(object val)
        {
            double parsed = 0;
            double.TryParse(val.ToString(), out parsed);
            return Math.Round(parsed, 3);
        }

        public static double Round(object val, int count)
        {
            double parsed = 0;
            double.TryParse(val.ToString(), out parsed);
            return Math.Round(parsed, count);
        }

        /// <summary>
        /// Goes through text and back, then keeps 2 decimals from 10 upward and 3 below: 12.3456
        /// gives 12.35, 1.23456 gives 1.235.
        /// </summary>
        public static double Round(double val)
        {
            double parsed = 0;
            double.TryParse(val.ToString(), out parsed);
            if (parsed >= 10)
            {
                return Math.Round(parsed, 2); 
            }
            else
            {
                return Math.Round(parsed, 3);
            }
        }
        #endregion

        #region 获取相应范围
        /// <summary>
        /// 获取坐标轴间隔列表
        /// </summary>
        /// <param name="middle"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        public static List<double> GetNumList(double middle, double current)
        {
            // A middle of 0 is replaced by 10 so the list is not all zeros.
            middle = (middle == 0) ? 10 : middle ;
            // Candidate steps from middle/20 to middle×40; with middle 10 they include 0.5, 1, 2,
            // 5, 10, 16, 25 and 100.
            List<double> numList = new List<double>()
            {
                RoundToCmb(middle / 20),
                RoundToCmb(middle / 15),
                RoundToCmb(middle / 10),
                RoundToCmb(middle / 8),
                RoundToCmb(middle / 5),
                RoundToCmb(middle / 4),
                RoundToCmb(middle / 2),
                RoundToCmb(middle / 1.6),
                RoundToCmb(middle / 1.2),
                RoundToCmb(middle),
                RoundToCmb(middle * 1.6),
                RoundToCmb(middle * 2.5),
                RoundToCmb(middle * 4),
                RoundToCmb(middle * 6),
                RoundToCmb(middle * 8),
                RoundToCmb(middle * 10),
                RoundToCmb(middle * 15),
                RoundToCmb(middle * 20),
                RoundToCmb(middle * 40),
            };
            // current is merged in so that the value in use always appears in the list, in its
            // sorted place.
            numList.Add(current);
            // Drops candidates that rounded to 0, e.g. middle 0.01 divided by 20 rounds to 0 at
            // two decimals.
            numList.RemoveAll(x => x == 0);
            numList.Sort();

            // Distinct keeps the sorted order, leaving one copy of each repeated step.
            return  numList.Distinct().ToList();
        }
        #endregion

        #region Convert between Bitmap and ImageSource
        public static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            BitmapImage bitmapimage = new System.Windows.Media.Imaging.BitmapImage();
            using (MemoryStream memory = new System.IO.MemoryStream())
            {
                // Encoded as PNG in memory; OnLoad makes EndInit read the whole stream, so the
                // image outlives the disposed MemoryStream, and Freeze lets it be used from other
                // threads.
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                bitmapimage.Freeze();
            }
            return bitmapimage;
        }
        #endregion

        #region 删除文件目录下所有文件
        /// <summary>
        /// 删除文件夹内所有文件
        /// </summary>
        /// <param name="srcPath">要删除文件的文件夹路径</param>
        public static void DelectDir(string srcPath)
        {
            // Empties the folder but keeps it, and a missing folder is ignored. The first failure
            // stops the loop and is shown and logged, leaving later entries in place.
            try
            {
                if (Directory.Exists(srcPath))
                {
                    DirectoryInfo dir = new DirectoryInfo(srcPath);
                    FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                    foreach (FileSystemInfo i in fileinfo)
                    {
                        if (i is DirectoryInfo)            //判断是否文件夹
                        {
                            DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                            subdir.Delete(true);          //删除子目录和文件
                        }
                        else
                        {
                            File.Delete(i.FullName);      //删除指定文件
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                Ini.WriteLog("DelectDir: " + ex.Message);
            }
        }
        #endregion

        #region 一元线性回归相关方法
        /// <summary>
        /// 获取波长增长率
        /// </summary>
        /// <param name="LiX"></param>
        /// <param name="LiY"></param>
        /// <returns></returns>
        public static double GetWaveGradient(List<double> LiX, List<double> LiY)
        {
            // Least-squares slope K = Σ(dx·dy) / Σ(dx²). For x {1,2,3} and y {2,4,6}: averages 2
            // and 4, numerator 4, denominator 2, so K = 2. Empty input gives 0, and equal x values
            // give a 0 denominator.
            double K = 0;
            if (LiX.Count > 0)
            {
                double averageX = LiX.Average();
                double averageY = LiY.Average();
                double sumNumerator = 0;
                double sumDenominator = 0;
                for (int i = 0; i < LiX.Count; i++)
                {
                    sumNumerator += (LiX[i] - averageX) * (LiY[i] - averageY);
                    sumDenominator += (LiX[i] - averageX) * (LiX[i] - averageX);
                }
                K = sumNumerator / sumDenominator;
            }
            return K;
        }

        /// <summary>
        /// Root Mean Square 均方根值计算
        /// </summary>
        /// <param name="Li"></param>
        /// <returns></returns>
        public static double RMS(List<double> Li)
        {
            // sqrt of the mean of squares: {3, 4} gives sqrt(12.5) ≈ 3.536; an empty list divides
            // 0 by 0.
            double sum = 0;
            foreach (var item in Li)
            {
                sum += item * item;
            }
            return Math.Sqrt(sum / Li.Count);
        }

        #endregion



    }
}
