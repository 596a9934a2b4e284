/*
 * Holds an axis name and six double values for data binding. Each property's setter stores the
 * value and then raises PropertyChanged with that property's name. Nothing here computes or checks
 * a value: b_a, rms, min and max are stored just as given.
 */
namespace BeldeRio
{
    /// <summary>
    /// Implementing INotifyPropertyChanged lets bound views subscribe; a handler reading the
    /// property gets the new value because the field is written before the event fires.
    /// </summary>
    public class WaveCursorPara :  System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private string _axisName;
        public string axisName
        {
            get { return _axisName; }
            // The event fires on every assignment, even an unchanged value; the name string must
            // match the property name exactly or listeners miss the update.
            set { _axisName = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("axisName")); }
        }
        private double _a;
        public double a
        {
            get { return _a; }
            set { _a = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("a")); }
        }
        private double _b;
        public double b
        {
            get { return _b; }
            set { _b = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("b")); }
        }

        private double _b_a;
        public double b_a
        {
            get { return _b_a; }
            // Setting a or b never updates b_a; it changes only through this setter.
            set { _b_a = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("b_a")); }
        }

        private double _rms;
        public double rms
        {
            get { return _rms; }
            set { _rms = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("rms")); }
        }

        private double _min;
        public double min
        {
            get { return _min; }
            set { _min = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("min")); }
        }

        private double _max;
        public double max
        {
            get { return _max; }
            // min and max are not compared, so max may be set below min.
            set { _max = value; if (this.PropertyChanged != null) this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("max")); }
        }
    }
}
