/*
 * Plain container of double values: minX and maxX for the X axis, and, for each of four Y series
 * numbered 1 to 4, a minY, maxY, avgY, sumY, fsumY and rmsY value, plus an int count. It has no
 * logic of its own, so whatever code fills the properties decides how each value is computed, and
 * nothing here keeps them consistent with each other.
 */
using System.Windows;
using System.Windows.Controls;
using BeldeRio.ParameterManage;
namespace BeldeRio
{
    public class MinMaxVisible
    {
        public double minX { get; set; }//找到可见的X轴最小值
        public double maxX { get; set; }//找到可见的X轴最大值
        public double minY1 { get; set; }
        public double maxY1 { get; set; }
        public double minY2 { get; set; }
        public double maxY2 { get; set; }
        public double minY3 { get; set; }
        public double maxY3 { get; set; }
        public double minY4 { get; set; }
        public double maxY4 { get; set; }
        public double avgY1 { get; set; }
        public double avgY2 { get; set; }
        public double avgY3 { get; set; }
        public double avgY4 { get; set; }
        public double sumY1 { get; set; }
        public double sumY2 { get; set; }
        public double sumY3 { get; set; }
        public double sumY4 { get; set; }
        public double fsumY1 { get; set; }
        public double fsumY2 { get; set; }
        public double fsumY3 { get; set; }
        public double fsumY4 { get; set; }
        public double rmsY1 { get; set; }
        public double rmsY2 { get; set; }
        public double rmsY3 { get; set; }
        public double rmsY4 { get; set; }
        public int count { get; set; }
    }
}
