using System.Collections.Generic;

namespace Revit2019.Model
{
    /// <summary>
    /// Revit参数组
    /// </summary>
    public class IXNERIAParameterGroup
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 参数列表
        /// </summary>
        public List<IXNERIAParameter> Parameters { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public IXNERIAParameterGroup()
        {
            // Starts empty, not null, so callers can add at once; the public setter can still
            // replace it.
            Parameters = new List<IXNERIAParameter>();
        }
    }
}
