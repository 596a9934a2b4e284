/*
 * Holds shared static state for the program and has no methods of its own: a numeric value, a
 * chart surface reference, a timer, five raw lists, four XY data series and five more lists of
 * doubles. The lists and series start empty and the timer starts unconfigured, so callers must
 * fill and set them up before relying on them.
 */
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Microsoft.Win32;
using System.Data.SqlTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace BeldeRio
{
    public class FFTHelper
    {
        /// <summary>
        /// Defaults to zero until a caller assigns it.
        /// </summary>
        public static double freq;
        /// <summary>
        /// Stays null until some caller assigns a surface.
        /// </summary>
        public static SciChartSurface sciChart;

        /// <summary>
        /// Created here, but no interval or Tick handler is set.
        /// </summary>
        public static DispatcherTimer LongClickTimer = new DispatcherTimer();
        /// <summary>
        /// Nothing in this class keeps these five lists at matching lengths.
        /// </summary>
        public static List<double> rawX = new List<double>();
        public static List<double> rawY1 = new List<double>();
        public static List<double> rawY2 = new List<double>();
        public static List<double> rawY3 = new List<double>();
        public static List<double> rawY4 = new List<double>();
        /// <summary>
        /// Each series exists from type load and starts with no points.
        /// </summary>
        public static IXyDataSeries<double, double> series1 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series2 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series3 = new XyDataSeries<double, double>();
        public static IXyDataSeries<double, double> series4 = new XyDataSeries<double, double>();
        public static List<double> listX = new List<double>();
        public static List<double> listY1 = new List<double>();
        public static List<double> listY2 = new List<double>();
        public static List<double> listY3 = new List<double>();
        public static List<double> listY4 = new List<double>();

    }
}
