using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Revit2019.Model
{
    /// <summary>
    /// A family type and the geometry ids it depends on.
    /// </summary>
    public class ExportFamily
    {
        /// <summary>
        /// 族类型ID
        /// </summary>
        public int Id { set; get; }

        /// <summary>
        /// Guid
        /// </summary>
        public string GlobalId { get; set; }
        /// <summary>
        /// 几何依赖顶点ID集合 也可以直接依赖 符号
        /// </summary>
        public List<int> GeometryIds { set; get; }
    }
}
