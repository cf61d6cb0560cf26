using Newtonsoft.Json;

namespace Revit2019.Util
{
    /// <summary>
    /// Only ScaleFactor is read from the JSON settings file; the ignored fields come from the form
    /// or from defaults.
    /// </summary>
    public class ExportSettings
    {
        /// <summary>
        /// 模型显示比例
        /// </summary>
        public double ScaleFactor { get; set; }
        /// <summary>
        /// 模型精度
        /// </summary>
        [JsonIgnore]
        public int LevelOfDetail { get; set; }
        /// <summary>
        /// 是否导出类型属性
        /// </summary>
        [JsonIgnore]
        public bool IsExportTypeProperty { get; set; }
        /// <summary>
        /// 是否使用共享坐标
        /// </summary>
        [JsonIgnore]
        public bool IsSharedCoordinate { get; set; }
        /// <summary>
        /// 是否共享族实例
        /// </summary>
        [JsonIgnore]
        public bool IsSharedFamilyInstance { get; set; }
        /// <summary>
        /// 是否导出二维视图
        /// </summary>
        [JsonIgnore]
        public bool IsExportView2D { get; set; }
        /// <summary>
        /// 是否导出空间和面积
        /// </summary>
        [JsonIgnore]
        public bool IsExportSpace { get; set; }
        /// <summary>
        /// 导出路径
        /// </summary>
        [JsonIgnore]
        public string OutputPath { get; set; }
        /// <summary>
        /// 导出的ZBIM文件名-.zip结尾
        /// </summary>
        [JsonIgnore]
        public string FileName { get; set; }
        /// <summary>
        /// Revit文件名
        /// </summary>
        [JsonIgnore]
        public string RevitFileName { get; set; }
    }
}
