/*
 * Collects every room in a Revit document and computes its solid with
 * SpatialElementGeometryCalculator. It triangulates each face of the solid into a deduplicated
 * vertex list plus triangle indices, and gathers the elements on the room's level that intersect
 * that solid. It then copies the room's parameters into groups named by their group label and
 * passes each room to JsonFileWriter.WriteRoom. The instance built with the three-argument
 * constructor drives the export and holds the label cache shared by all rooms, while each room's
 * data goes into a separate ExportRoom built without arguments.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Revit2019.RevitConvert;
using Revit2019.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Revit2019.Model
{
    public class ExportRoom
    {
        private readonly IConvertCallBack m_ICa = null;
        private readonly Document m_Doc = null;
        /// <summary>
        /// Caches the display label of each BuiltInParameterGroup, so LabelUtils is asked once per
        /// group while this instance lives.
        /// </summary>
        private Dictionary<BuiltInParameterGroup, string> m_ParameterGroupDic = null;
        private readonly JsonFileWriter m_JsonW = null;
        public string RoomId { get; set; }
        public List<double> Positions { get; set; }//位置信息

        /// <summary>
        /// One entry per triangle corner, pointing to a vertex's order of first appearance, so
        /// three entries per triangle.
        /// </summary>
        public List<uint> Indices { get; set; }//索引信息

        public string RoomName { get; set; }//名称
        public string LevelName { get; set; }//所在楼层
        public List<string> Elements { get; set; }//构件
        public List<IXNERIAParameterGroup> ParameterGroups { get; set; }//属性

        /// <summary>
        /// Per-room instances come from here, with document, callback and writer left unset, so
        /// only the three-argument constructor gives an instance that can run WriteRoom.
        /// </summary>
        public ExportRoom()
        {
            Elements = new List<string>();
            ParameterGroups = new List<IXNERIAParameterGroup>();
        }

        /// <summary>
        /// Chains to this() so that Elements and ParameterGroups are created too.
        /// </summary>
        public ExportRoom(Document doc, IConvertCallBack convertCallBack, JsonFileWriter jsonFileWriter) : this()
        {
            m_Doc = doc;
            m_ICa = convertCallBack;
            m_JsonW = jsonFileWriter;
            m_ParameterGroupDic = new Dictionary<BuiltInParameterGroup, string>();
        }

        public void WriteRoom()
        {
            m_ICa.SetMessage("获取房间信息");
            RoomFilter roomFilter = new RoomFilter();
            FilteredElementCollector e = new FilteredElementCollector(m_Doc);
            var modelElements = e.WherePasses(roomFilter).ToElements();
            m_ICa.SetMessage("遍历房间信息");
            foreach (Element m in modelElements)
            {
                m_ICa.SetMessage(string.Format("正在导出名称为{0}的房间", m.Name));
                ExportRoom viz = new ExportRoom();
                viz.Positions = new List<double>();
                viz.Indices = new List<uint>();
                viz.RoomName = m.Name;
                // Looks the element up again by UniqueId to get it typed as Room, so that LevelId
                // can be read.
                Room room = m_Doc.GetElement(m.UniqueId) as Room;
                viz.RoomId = room.UniqueId;
                viz.LevelName = (m_Doc.GetElement(room.LevelId) as Autodesk.Revit.DB.Level).Name;
                SpatialElementGeometryCalculator spatialElementGeCalculator = new SpatialElementGeometryCalculator(m_Doc);
                SpatialElementGeometryResults results;
                // If the geometry calculation throws, the room is skipped and nothing is reported
                // for it.
                try
                {
                    results = spatialElementGeCalculator.CalculateSpatialElementGeometry(room);
                }

                catch (Exception)
                {
                    continue;
                }
                Solid solid = results.GetGeometry();
                if (null == solid || 0 == solid.Faces.Size || 0 == solid.Edges.Size)
                    continue;
                int pointNumber = 0;
                // Maps an "x,y,z" string of the vertex's default double formatting to its index.
                // For example, corner (1,2,3) seen first gets index 0 and its position is
                // appended. When a later triangle or face reaches the same corner, it only adds
                // index 0 again.
                Hashtable table = new Hashtable();
                foreach (Face face in solid.Faces)
                {
                    Mesh mesh = face.Triangulate();
                    for (int i = 0; i < mesh.NumTriangles; i++)
                    {
                        MeshTriangle triangle = mesh.get_Triangle(i);
                        for (int j = 0; j < 3; j++)
                        {
                            XYZ v = triangle.get_Vertex(j);
                            if (!table.ContainsKey(string.Format("{0},{1},{2}", v.X, v.Y, v.Z)))
                            {
                                table.Add(string.Format("{0},{1},{2}", v.X, v.Y, v.Z), pointNumber++);
                                viz.Positions.AddRange(v.ToExport());
                            }
                            // The table holds boxed ints, so the value is converted to uint for
                            // Indices.
                            viz.Indices.Add(Convert.ToUInt32(table[string.Format("{0},{1},{2}", v.X, v.Y, v.Z)]));
                        }
                    }
                }
                m_ICa.SetMessage(string.Format("正在导出名称为{0}的房间所属构件", m.Name));
                // The level filter narrows the set before the intersection test, so elements on
                // other levels are left out even when they intersect the room.
                ElementLevelFilter elementLevelFilter = new ElementLevelFilter(room.LevelId);
                var fliterNew = new FilteredElementCollector(m_Doc).WherePasses(elementLevelFilter);
                ElementIntersectsSolidFilter sf = new ElementIntersectsSolidFilter(solid);
                List<Element> elements = fliterNew.WherePasses(sf).ToElements().ToList();
                foreach (var element in elements)
                    viz.Elements.Add(element.UniqueId);
                // A room with no triangles is neither given parameters nor written.
                if (viz.Indices.Count > 0)
                {
                    m_ICa.SetMessage(string.Format("正在导出名称为{0}的房间属性", m.Name));
                    foreach (Parameter parameter in m.GetOrderedParameters())
                    {
                        string groupName;
                        IXNERIAParameter vizP = new IXNERIAParameter();
                        vizP.Name = parameter.Definition.Name;
                        vizP.StorageType = parameter.StorageType.ToString();
                        vizP.UnitType = parameter.Definition.UnitType.ToString();
                        // String parameters keep their raw text, and all others use
                        // AsValueString's display form.
                        if (parameter.StorageType == StorageType.String)
                            vizP.Value = parameter.AsString();
                        else
                            vizP.Value = parameter.AsValueString();
                        if (!m_ParameterGroupDic.TryGetValue(parameter.Definition.ParameterGroup, out groupName))
                        {
                            groupName = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup);
                            m_ParameterGroupDic.Add(parameter.Definition.ParameterGroup, groupName);
                        }
                        // The substitute name is applied on each use, while the cache still holds
                        // the empty label.
                        if (string.IsNullOrEmpty(groupName))
                            groupName = "默认属性";
                        // Groups are matched by label text, so different group values with the
                        // same label share one group.
                        var parameterGroup = viz.ParameterGroups.Where(x => x.Name == groupName).FirstOrDefault();
                        if (parameterGroup == null)
                        {
                            parameterGroup = new IXNERIAParameterGroup();
                            parameterGroup.Name = groupName;
                            viz.ParameterGroups.Add(parameterGroup);
                        }
                        // Within a group, the first parameter with a given name is kept and later
                        // ones are dropped.
                        var parameterGroupInfo = parameterGroup.Parameters.Where(x => x.Name == vizP.Name).FirstOrDefault();
                        if (parameterGroupInfo == null)
                            parameterGroup.Parameters.Add(vizP);
                    }
                    m_JsonW.WriteRoom(viz);
                }
            }
        }
    }
}
