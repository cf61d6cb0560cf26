using Newtonsoft.Json;

namespace Revit2019.Model
{
    /// <summary>
    /// A level's name and elevation.
    /// </summary>
    public class ExportLevel
    {
        /// <summary>
        /// 层名称
        /// </summary>
        public string LevelName { set; get; }
        /// <summary>
        /// 海拔高度
        /// </summary>
        public double Elevation { set; get; }
    }
}
