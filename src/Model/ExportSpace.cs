using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportSpace
    {
        /// <summary>
        /// 空间元素编码
        /// </summary>
        public string SpaceId { get; set; }
        /// <summary>
        /// 空间名称
        /// </summary>
        public string SpaceName { get; set; }
        /// <summary>
        /// 所属楼层
        /// </summary>
        public string LevelName { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public List<IXNERIAParameterGroup> ParameterGroups { get; set; }
        /// <summary>
        /// 位置信息
        /// </summary>
        public List<double> Positions { get; set; }
        /// <summary>
        /// 索引信息
        /// </summary>
        public List<uint> Indices { get; set; }
        /// <summary>
        /// 构件编码列表
        /// </summary>
        public List<string> Elements { get; set; }
        /// <summary>
        /// Only ParameterGroups and Elements start as empty lists; Positions and Indices stay null
        /// until assigned.
        /// </summary>
        public ExportSpace()
        {
            ParameterGroups = new List<IXNERIAParameterGroup>();
            Elements = new List<string>();
        }
    }
}
