/*
 * Carries the same fields and notification pattern as INPUT: number, name, parameter tables,
 * selection lists, chosen function and logic codes, and on/off delays. Only the four backed
 * properties fun, logic, ontime and offtime notify bindings. Both codes start as an empty string
 * and both delays start at zero until a caller assigns them.
 */
using BeldeRio.ParameterManage;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace BeldeRio.TestRun
{
    public class OUTPUT : INotifyPropertyChanged
    {
        #region 变量
        public event PropertyChangedEventHandler PropertyChanged;  //实现INotifyPropertyChanged接口
        //编号和名称
        public int num { get; set; }
        public string name { get; set; }
        //功能参数表
        public ParaTab funPara { get; set; }
        //功能编号
        private string _fun = "";
        public string fun
        {
            get { return _fun; }
            set { _fun = value; if (PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs("fun")); }
        }
        //功能筛选列表
        public List<selectItem> funSelect { get; set; }
        //逻辑参数表
        public ParaTab logicPara { get; set; }
        //逻辑编号
        private string _logic = "";
        public string logic
        {
            get { return _logic; }
            set { _logic = value; if (PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs("logic")); }
        }
        //逻辑筛选列表
        public string logicSelect { get; set; }

        //接通延时表和断开延时表
        public ParaTab ontimePara { get; set; }
        public ParaTab offtimePara { get; set; }
        //将接通延时作为可以供数据绑定的属性
        private int _ontime = 0;
        public int ontime
        {
            get { return _ontime; }
            // Stores the delay as given, with no range check, so a negative or very large value is
            // kept. Bound views are told through the "ontime" name.
            set { _ontime = value; if (PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs("ontime")); }
        }
        //将断开延时作为可以供数据绑定的属性
        private int _offtime = 0;
        public int offtime
        {
            get { return _offtime; }
            set { _offtime = value; if (PropertyChanged != null)PropertyChanged(this, new PropertyChangedEventArgs("offtime")); }
        }
        #endregion
    }
}
