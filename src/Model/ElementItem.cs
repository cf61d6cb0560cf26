namespace Revit2019.Model
{
    /// <summary>
    /// 模型元素属性
    /// </summary>
    public class ElementItem
    {
        /// <summary>
        /// 类别名称
        /// </summary>
        public string CategoryName { set; get; }

        /// <summary>
        /// 族名称
        /// </summary>
        public string FamilyName { set; get; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string FamilyTypeName { set; get; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 唯一编码
        /// </summary>
        public string GlobalId { set; get; }
    }
}
