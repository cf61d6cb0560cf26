namespace Revit2019.Model
{
    /// <summary>
    /// 导出文件信息
    /// </summary>
    public class ExportFileInfo
    {
        /// <summary>
        /// 导出文图纸名称
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// 导出文图纸类型
        /// </summary>
        public ExportFileType FileType { set; get; }

        /// <summary>
        /// 导出文件缩略图
        /// </summary>
        public string Thumbnail { set; get; }

        /// <summary>
        /// 导出文件路径,相对目录
        /// </summary>
        public string FilePath { set; get; }
    }
}
