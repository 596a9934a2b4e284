/*
 * Holds one parameter record for WPF data binding: identity, address, numeric values and limits,
 * unit and access text. Only state and currentVal raise PropertyChanged, so a bound view refreshes
 * automatically just for those two.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace BeldeRio
{
    public class ParaTab: INotifyPropertyChanged
    {
        private bool _state;
        private long _currentVal;
        public event PropertyChangedEventHandler PropertyChanged;   // 仿照UI,给自定义类加事件

        public bool state
        {
            get
            {
                return _state;
            }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                _state = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("state"));   // 通知UI,状态改变
            }
        }
        public string number { get; set; }
        public string groupNo { get; set; }
        public string name { get; set; }
        public int addr { get; set; }
        public long currentVal 
        {
            get
            {
                return _currentVal;
            }
            set
            {
                _currentVal = value;
                // The string passed must match the property name exactly, or bindings on
                // currentVal will not refresh.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("currentVal"));  // 通知UI,数据改变
            }
        }
        public long defaultVal { get; set; }
        public long savedVal { get; set; }
        /// <summary>
        /// Neither bound is enforced; currentVal's setter stores any value as given.
        /// </summary>
        public long maxVal { get; set; }
        public long minVal { get; set; }
        public string unit { get; set; }
        public int valSize { get; set; }
        public int auth { get; set; }
        public string userCnf { get; set; }
        public string setCnf { get; set; }
        public Comnunication.ValueConversion get { get; set; }
        public string Authority { get; set; }
    }
}
