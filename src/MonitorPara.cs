/*
 * Plain data holders: MonitorPara groups three monitored counters under an ID, and GainItem ties a
 * parameter record to its editing controls, option list and a write flag.
 */
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace BeldeRio
{
    public class MonitorPara
    {
        public int ID
        {
            get;
            set;
        }
        public long motionTimes
        {
            get;
            set;
        }
        public long torque
        {
            get;
            set;
        }
        public long overshootPulseNo
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Same shape as funItem but without a name label, and with an added writeFlag.
    /// </summary>
    public class GainItem
    {
        public bool writeFlag
        {
            get;
            set;
        }
        public ParaTab item
        {
            get;
            set;
        }
        public TextBox input
        {
            get;
            set;
        }
        public ComboBox select
        {
            get;
            set;
        }
        public Label unit
        {
            get;
            set;
        }
        public List<ParameterManage.selectItem> selectItem
        {
            get;
            set;
        }
    }
}
