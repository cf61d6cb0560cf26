namespace Revit2019.Model
{
    /// <summary>
    /// 平面图
    /// </summary>
    public class View2DInfo
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public ExportFileType exportFileType { get; set; }
        /// <summary>
        /// 截图
        /// </summary>
        public string Thumbnail { get; set; }
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FileFullPath { get; set; }
        /// <summary>
        /// level编码
        /// </summary>
        public int levelElementId { get; set; }
        /// <summary>
        /// 房间颜色
        /// </summary>
        public RoomColor roomColor { get; set; }
    }
}
