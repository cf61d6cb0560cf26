using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Revit2019.Model
{
    /// <summary>
    /// One exported element. ElemType and OriginalType hold the type name and family name joined by
    /// a hyphen.
    /// </summary>
    public class ExportElement
    {
        /// <summary>
        /// 构件ID
        /// </summary>
        public int Id { set; get; }
        /// <summary>
        /// Guid
        /// </summary>
        public string GlobalId { set; get; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; }
        /// <summary>
        /// 类型名称 类型名称-族名称
        /// </summary>
        public string ElemType { set; get; }
        /// <summary>
        /// 原始类型名称 类型名称-族名称
        /// </summary>
        public string OriginalType { set; get; }
        /// <summary>
        /// 层属性
        /// </summary>
        public string LevelName { set; get; }
        /// <summary>
        /// 符号ID任务队列编码集合
        /// </summary>
        public List<ExportSymbolInfo> Symbols { set; get; }
    }
}
