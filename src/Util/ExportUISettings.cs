/*
 * Ribbon tab and button captions, read from an optional JSON file.
 */
namespace Revit2019.Util
{
    public class ExportUISettings
    {
        public string RibbonTabName { get; set; }

        /// <summary>
        /// 启动导出功能的推按钮的名称
        /// </summary>
        public string ExportPushButtonName { get; set; }
    }
}
