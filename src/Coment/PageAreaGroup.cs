/*
 * Builds a fixed table of regions, each a list of AreaModel provinces parsed from "name,id"
 * strings and exposed through the static All list.
 */
using System.Collections.Generic;

namespace testShell.Coment
{
    /// <summary>
    /// 地区分组，Id 与服务端一致（全国 0）
    /// </summary>
    public class PageAreaGroup : List<AreaModel>
    {
        public string Title { get; set; }
        public string ShortName { get; set; }

        public PageAreaGroup(string title, string shortName, params string[] provinces)
        {
            Title = title;
            ShortName = shortName;
            foreach (string province in provinces)
            {
                // Each string needs a comma followed by an integer: "北京,1" gives Province 北京 and
                // ProvinceId 1. A string with no comma throws IndexOutOfRangeException, and a
                // non-number throws FormatException.
                string[] nameId = province.Split(',');
                Add(new AreaModel(nameId[0], int.Parse(nameId[1])));
            }
        }

        /// <summary>
        /// Created once with the type. Ids are 0 for the nationwide entry, then run 1 to 34 across
        /// the regions in list order.
        /// </summary>
        public static List<PageAreaGroup> All { get; } = new List<PageAreaGroup>
        {
            new PageAreaGroup("全国", "全", "全国,0"),
            new PageAreaGroup("华北", "北", "北京,1", "天津,2", "河北,3", "山西,4", "内蒙古,5"),
            new PageAreaGroup("东北", "东北", "辽宁,6", "吉林,7", "黑龙江,8"),
            new PageAreaGroup("华东", "东", "上海,9", "江苏,10", "浙江,11", "安徽,12", "福建,13", "江西,14", "山东,15"),
            new PageAreaGroup("华中", "中", "河南,16", "湖北,17", "湖南,18"),
            new PageAreaGroup("华南", "南", "广东,19", "广西,20", "海南,21"),
            new PageAreaGroup("西南", "西南", "重庆,22", "四川,23", "贵州,24", "云南,25", "西藏,26"),
            new PageAreaGroup("西北", "西北", "陕西,27", "甘肃,28", "青海,29", "宁夏,30", "新疆,31"),
            new PageAreaGroup("港澳台", "港", "台湾,32", "香港,33", "澳门,34"),
        };
    }
}
