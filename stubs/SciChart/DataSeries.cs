// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries
    {
        int Count { get; }
        IList XValues { get; }
        IList YValues { get; }
        void Clear();
    }

    public interface IDataSeries<TX, TY> : IDataSeries
    {
        new IList<TX> XValues { get; }
        new IList<TY> YValues { get; }
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
    {
        /// <summary>
        /// null = unlimited; N keeps only the last N points. Setting it clears the series.
        /// </summary>
        int? FifoCapacity { get; set; }
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    /// <summary>
    /// Lets the renderable series tell its surface that the points changed.
    /// </summary>
    internal interface IDataChangeSource
    {
        event EventHandler DataChanged;
    }

    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>, IDataChangeSource
    {
        private readonly List<TX> _x = new List<TX>();
        private readonly List<TY> _y = new List<TY>();
        private int? _fifoCapacity;

        public event EventHandler DataChanged;

        public int Count
        {
            get { return _x.Count; }
        }

        public IList<TX> XValues
        {
            get { return _x; }
        }

        public IList<TY> YValues
        {
            get { return _y; }
        }

        IList IDataSeries.XValues { get { return _x; } }
        IList IDataSeries.YValues { get { return _y; } }

        public int? FifoCapacity
        {
            get { return _fifoCapacity; }
            set
            {
                _fifoCapacity = value;
                Clear();
            }
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            _x.AddRange(x);
            _y.AddRange(y);
            // FIFO: 只保留最后 N 个点
            TrimToCapacity(_x);
            TrimToCapacity(_y);
            OnDataChanged();
        }

        public void Clear()
        {
            _x.Clear();
            _y.Clear();
            OnDataChanged();
        }

        private void TrimToCapacity<T>(List<T> list)
        {
            int over = _fifoCapacity.HasValue ? list.Count - Math.Max(_fifoCapacity.Value, 0) : 0;
            if (over > 0) list.RemoveRange(0, over);
        }

        private void OnDataChanged()
        {
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
    }
}
