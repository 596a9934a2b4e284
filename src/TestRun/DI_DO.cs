/*
 * Holds one row of settings for a digital input (DI) and one for a digital output (DO), each with
 * a number, name, function and logic, and DI also with a time. Only fun, logic and time notify
 * listeners through PropertyChanged when set. num, name, the ParaTab members and the selectItem
 * lists change silently.
 */
using BeldeRio.ParameterManage;
using System.Collections.Generic;
using System.ComponentModel;

namespace BeldeRio.TestRun
{
    public class DI:INotifyPropertyChanged
    {
        public int num { get; set; }
        public string name { get; set; }
        public ParaTab funPara { get; set; }
        /// <summary>
        /// Starts as an empty string, so fun reads "" rather than null until it is assigned.
        /// </summary>
        private string _fun = "";
        public string fun
        {
            get { return _fun; }
            set
            {

                // The event is raised on every assignment, even when the new value equals the old
                // one.
                _fun = value;
                // With no subscribers the event is null, and this check skips raising it.
                if (PropertyChanged != null)
                {
                    // The name passed must match the property name exactly, since listeners match
                    // notifications by that name.
                    PropertyChanged(this, new PropertyChangedEventArgs("fun"));
                }
            }
        }
        public List<selectItem> funSelect { get; set; }

        public ParaTab logicPara { get; set; }
        private string _logic = "";
        public string logic
        {
            get { return _logic; }
            set 
            {

                _logic = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("logic"));
                }
            }
        }

        public List<selectItem> logicSelect {get;set;}
        public ParaTab timePara { get; set; }
        /// <summary>
        /// Defaults to 0 until assigned.
        /// </summary>
        private int _time;
        public int time
        {
            get { return _time; }
            set { _time = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("time"));
            }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
    /// <summary>
    /// Same as DI but without timePara and time.
    /// </summary>
    public class DO : INotifyPropertyChanged
    {
        public int num { get; set; }
        public string name { get; set; }
        public ParaTab funPara { get; set; }
        private string _fun = "";
        public string fun
        {
            get { return _fun; }
            set
            {

                _fun = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("fun"));
                }
            }
        }
        public List<selectItem> funSelect { get; set; }

        public ParaTab logicPara { get; set; }
        private string _logic = "";
        public string logic
        {
            get { return _logic; }
            set
            {

                _logic = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("logic"));
                }
            }
        }

        public List<selectItem> logicSelect { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
