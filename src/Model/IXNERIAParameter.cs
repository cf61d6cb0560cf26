namespace Revit2019.Model
{
    /// <summary>
    /// 属性
    /// </summary>
    public class IXNERIAParameter
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 参数类型
        /// </summary>
        public string StorageType { get; set; }
        /// <summary>
        /// 单位类型
        /// </summary>
        public string UnitType { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }
}
