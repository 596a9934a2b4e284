/*
 * Holds the program-wide chart state as static fields: timers, buffer sizes, four plotted data
 * series with matching copy and comparison sets, raw value lists, colours, slice annotations and
 * axes. Static initializers create each object once, when the class is first used, and every user
 * of the class shares those instances. DispatcherTimers and WPF elements bind to the thread that
 * creates them, so that first use must happen on the UI thread.
 */
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BeldeRio
{
    public class WaveHelper
    {
        /// <summary>
        /// Both start at 0.0 until assigned.
        /// </summary>
        public static double wiX, TimeTick;
        //定时更新数据集
        public static System.Windows.Threading.DispatcherTimer waveTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// None of the three timers gets an Interval or Tick handler here, so each stays idle until
        /// it is configured and started.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer LongClickTimer = new System.Windows.Threading.DispatcherTimer();
        public static int maxFifoSize = 3000000;//Fifo的总数据数据  
        public static int FifoSize = 1000;//如果使用循环读，FifoSize为一次循环读的数量；如果是读取一次，为总数量
        /// <summary>
        /// The DispatcherTimer constructor binds to the current thread's Dispatcher, and Tick then
        /// runs on that thread.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer axisTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Starts at 0; a double divided by it gives Infinity or NaN rather than an exception.
        /// </summary>
        public static double freq = 0;
        /// <summary>
        /// Separate lists; nothing here keeps their counts equal.
        /// </summary>
        public static List<double> cmbList = new List<double>();
        public static List<double> cmbListX = new List<double>();
        public static string DirPath = "";
        /// <summary>
        /// A static bool defaults to false, so single capture is off until it is set.
        /// </summary>
        public static bool IsSingleSample;//是否单次采集
        /// <summary>
        /// Twelve separate series objects: four live, four Copy and four Cmp, so clearing one set
        /// does not touch the others.
        /// </summary>
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series1 = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series2 = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series3 = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series4 = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series1Copy = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series2Copy = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series3Copy = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series4Copy = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series1Cmp = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series2Cmp = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series3Cmp = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        public static Abt.Controls.SciChart.Model.DataSeries.IXyDataSeries<double, double> series4Cmp = new Abt.Controls.SciChart.Model.DataSeries.XyDataSeries<double, double>();
        /// <summary>
        /// listX is the shared X list for listY1 to listY4; their counts are not kept aligned here.
        /// </summary>
        public static List<double> listX = new List<double>();
        public static List<double> listY1 = new List<double>();
        public static List<double> listY2 = new List<double>();
        public static List<double> listY3 = new List<double>();
        public static List<double> listY4 = new List<double>();

        public static Image image;
        public static bool IsMouseUp;
        /// <summary>
        /// default(Color) has every channel at 0, which equals hideColor, so an unassigned colour
        /// draws nothing.
        /// </summary>
        public static Color colorY1;
        public static Color colorY2;
        public static Color colorY3;
        public static Color colorY4;
        public static Color hideColor = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
        /// <summary>
        /// Static modifier and annotation instances are WPF elements, so each can sit on only one
        /// chart's visual tree at a time.
        /// </summary>
        public static VerticalSliceModifier verticalSliceModifier = new VerticalSliceModifier();

        public static VerticalLineAnnotation slice1 = new VerticalLineAnnotation();//第一根竖线slice
        public static VerticalLineAnnotation slice2 = new VerticalLineAnnotation();//第二根竖线slice
        public static HorizontalLineAnnotation slice3 = new HorizontalLineAnnotation();//第一根横线slice
        public static HorizontalLineAnnotation slice4 = new HorizontalLineAnnotation();//第二根横线slice
        /// <summary>
        /// The five axes are single shared instances; attaching them to a second chart surface
        /// requires detaching them first.
        /// </summary>
        public static NumericAxis axisX = new NumericAxis();
        public static NumericAxis axisY1 = new NumericAxis();
        public static NumericAxis axisY2 = new NumericAxis();
        public static NumericAxis axisY3 = new NumericAxis();
        public static NumericAxis axisY4 = new NumericAxis();
    }
}
