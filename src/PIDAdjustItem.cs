/*
 * Holds one tunable parameter with the WPF controls showing it: a text box or a combo box with its
 * choices, a unit label and a pending-write flag.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using BeldeRio.ParameterManage;

namespace BeldeRio
{
    public class PIDAdjustItem
    {
        public bool writeFlag { get; set; }          //是否写入
        public ParaTab item { get; set; }            //参数信息
        public TextBox input { get; set; }           //输入框
        public ComboBox select { get; set; }         //选择框 
        public Label unit { get; set; }              //单位
        public List<selectItem> selectItem { get; set; }    //选择项列表
    }
}
