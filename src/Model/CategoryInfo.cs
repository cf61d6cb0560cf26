/*
 * Holds one category mapping record (id, name, IFC name) and round-trips a whole list of them
 * through an XML file with XmlSerializer. SaveToXml writes the list and LoadFromXml reads it back
 * as a List<CategoryInfo>.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Revit2019.Model
{
    /// <summary>
    /// 构件类别信息
    /// </summary>
    public class CategoryInfo
    {
        /// <summary>
        /// 构件类别Id
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// 构件类别名称
        /// </summary>
        public string CategoryName { set; get; }

        /// <summary>
        /// IFC构件类别名称
        /// </summary>
        public string CategoryIFCName { set; get; }

        /// <summary>
        /// 保存类型库信息到xml文件
        /// </summary>
        /// <param name="filePath">xml文件路径</param>
        /// <param name="categoryInfos">类型库集合</param>
        public static void SaveToXml(string filePath, List<CategoryInfo>
            categoryInfos)
        {
            // A null or empty list returns before any StreamWriter is created, so an existing file
            // at filePath is neither created nor truncated.
            if (categoryInfos == null || categoryInfos.Count < 1)
                return;

            // StreamWriter overwrites any existing file, and the using block closes it even if
            // serialization throws.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<CategoryInfo>));
                serializer.Serialize(writer, categoryInfos);
            }
        }

        /// <summary>
        /// 读取配置文件中的需要导出的类型库
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<CategoryInfo> LoadFromXml(string filePath)
        {
            List<CategoryInfo> categoryInfos = null;

            // A missing file returns null rather than an empty list, so callers must handle null.
            if (!File.Exists(filePath))
                return categoryInfos;

            using (StreamReader reader = new StreamReader(filePath))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<CategoryInfo>));
                categoryInfos = serializer.Deserialize(reader) as List<CategoryInfo>;
            }

            return categoryInfos;
        }
    }
}
