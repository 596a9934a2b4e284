using System.ComponentModel;

namespace BeldeRio
{
    /// <summary>
    /// One row of the device grids (NetConfig, DeviceNum, DeleteDevice). Only state tells a bound
    /// display when it changes, so the check boxes follow select-all and cancel-all.
    /// </summary>
    public class DeviceTab : INotifyPropertyChanged
    {
        private bool _state;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool state
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("state"));   // 通知UI,状态改变
            }
        }
        public int number { get; set; }
        public string model { get; set; }
        public int address { get; set; }
        public string isConnect { get; set; }
    }
}
