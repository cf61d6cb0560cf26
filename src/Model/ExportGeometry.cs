using Newtonsoft.Json;
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportGeometry
    {
        /// <summary>
        /// 集合图元ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 变换矩阵
        /// </summary>
        public List<double> Transform { get; set; }

        /// <summary>
        /// 构件ID
        /// </summary>
        public int ElementId { set; get; }
        /// <summary>
        /// 顶点集合
        /// </summary>
        public List<double> Positions { set; get; }
        /// <summary>
        /// 法线集合
        /// </summary>
        public List<double> Normals { set; get; }
        /// <summary>
        /// UV集合
        /// </summary>
        public List<double> UVs { set; get; }
        /// <summary>
        /// 顶点索引集合
        /// </summary>
        public List<uint> Indices { set; get; }
        /// <summary>
        /// 材质ID 集合
        /// </summary>
        public string MaterialId { get; set; }

        /// <summary>
        /// All lists start empty, so geometry can be appended without null checks.
        /// </summary>
        public ExportGeometry()
        {
            Positions = new List<double>();
            Normals = new List<double>();
            UVs = new List<double>();
            Indices = new List<uint>();
            Transform = new List<double>();
        }
    }
}
