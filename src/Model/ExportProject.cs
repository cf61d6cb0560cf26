using Newtonsoft.Json;
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportProject
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 长度单位
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// 业主名称
        /// </summary>
        public string ClientName { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 是否族文件
        /// </summary>
        public bool IsFamilyDocument { get; set; }
        /// <summary>
        /// 缩放比例
        /// </summary>
        public double ScaleFactor { get; set; }
        /// <summary>
        /// 楼层集合
        /// </summary>
        public List<ExportLevel> Levels { set; get; }
        /// <summary>
        /// 轴网集合
        /// </summary>
        public List<ExportAxis> Axiss { set; get; }
        /// <summary>
        /// 导出文图纸集合
        /// </summary>
        public List<ExportFileInfo> Files { set; get; }
        /// <summary>
        /// 导出Zip名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftVersion { get; set; }
        /// <summary>
        /// 数据版本
        /// </summary>
        public string DataVersion { get; set; }
        /// <summary>
        /// Addin版本
        /// </summary>
        public string AddinVersion { get; set; }
        /// <summary>
        /// The defaults give a non-null name and empty collections, so the object serializes
        /// cleanly even before it is filled.
        /// </summary>
        public ExportProject()
        {
            DataVersion = "1.0";
            AddinVersion = "2.0";
            this.Name = "default";
            this.IsFamilyDocument = false;
            this.Levels = new List<ExportLevel>();
            this.Axiss = new List<ExportAxis>();
            this.Files = new List<ExportFileInfo>();
        }
    }
}
