using System.Collections.Generic;

namespace Revit2019.Model
{
    /// <summary>
    /// 构件图元信息
    /// </summary>
    public class ElementProperty
    {
        /// <summary>
        /// 构件Id
        /// </summary>
        public int ElementId { set; get; }

        /// <summary>
        /// 是否为类型图元
        /// </summary>
        public bool IsElementType { set; get; }

        /// <summary>
        /// 类型ID
        /// </summary>
        public int ElementTypeId { set; get; }

        /// <summary>
        /// 所有参数组
        /// </summary>
        public List<IXNERIAParameterGroup> ParameterGroups { set; get; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ElementProperty()
        {
            IsElementType = false;
            // The group list starts empty, so callers can add to it without a null check.
            ParameterGroups = new List<IXNERIAParameterGroup>();
        }
    }
}
