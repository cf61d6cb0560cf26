using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Revit2019.Model;
using Revit2019.RevitConvert;
using Revit2019.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Revit2019
{
    public class ExportIXNERIAData : IModelExportContext
    {
        private readonly Document document_0;
        private readonly View3D view3D_0;
        public ExportSettings Settings { get; set; }
        private List<int> list_0;
        private int int_0;
        private List<ExportStyle> list_1;
        private Dictionary<string, List<ExportStyle>> dictionary_0;
        private readonly Dictionary<int, RoomColor> dictionary_3 = new Dictionary<int, RoomColor>();
        private List<FamilyInstanceInfo> list_2;
        private List<ExportSymbolInfo> list_3;
        private readonly List<CategoryInfo> list_4;
        private readonly List<ExportFileInfo> list_5;
        private List<ElementItem> list_6;
        private List<ExportGeometry> list_7;
        private Dictionary<string, ExportGeometry> dictionary_1;
        private Dictionary<string, ExportGeometry> dictionary_2;
        private Stack<Dictionary<string, ExportGeometry>> stack_0;
        private string string_0;
        private int int_1;
        private Stack<bool> stack_1;
        private readonly Stack<Document> stack_2;
        private readonly JsonFileWriter jsonFileWriter_0;
        private Transformations transformations_0;
        private readonly IConvertCallBack iconvertCallBack_0;
        private readonly TextureTool textureTool_0;
        private readonly string string_1;
        private Element element_0;
        private Dictionary<BuiltInParameterGroup, string> dictionary_4;
        private List<Level> list_8;
        private List<ExportAxis> list_9;
        private Stack<List<Level>> stack_3;
        private bool method_0()
        {
            return stack_1.Peek();
        }

        private Dictionary<string, ExportGeometry> method_1()
        {
            return stack_0.Peek();
        }

        private ExportGeometry method_2()
        {
            return dictionary_2[string_0];
        }
        private ExportGeometry method_3()
        {
            return method_1()[string_0];
        }
        public ExportIXNERIAData(Document doc, View3D view, string path, List<CategoryInfo> categoryList, string projectName, List<ExportFileInfo> filelist, IConvertCallBack convertCallBack, Dictionary<int, RoomColor> colorMap)
        {
            document_0 = doc;
            view3D_0 = view;
            list_4 = categoryList;
            iconvertCallBack_0 = convertCallBack;
            string_1 = projectName;
            stack_2 = new Stack<Document>();
            textureTool_0 = new TextureTool();
            jsonFileWriter_0 = new JsonFileWriter(path);
            list_5 = filelist;
            dictionary_3 = colorMap;
        }
        private int int_2 = 10000000;
        public int GetSameElementCount()
        {
            return int_0;
        }
        bool IExportContext.Start()
        {
            int_5 = 1;
            int_0 = 0;
            list_0 = new List<int>();
            list_1 = new List<ExportStyle>();
            dictionary_0 = new Dictionary<string, List<ExportStyle>>();
            list_3 = new List<ExportSymbolInfo>();
            stack_1 = new Stack<bool>();
            stack_0 = new Stack<Dictionary<string, ExportGeometry>>();
            dictionary_1 = new Dictionary<string, ExportGeometry>();
            dictionary_2 = new Dictionary<string, ExportGeometry>();
            list_2 = new List<FamilyInstanceInfo>();
            list_7 = new List<ExportGeometry>();
            dictionary_4 = new Dictionary<BuiltInParameterGroup, string>();
            list_6 = new List<ElementItem>();
            stack_3 = new Stack<List<Level>>();
            list_9 = new List<ExportAxis>();
            stack_2.Clear();
            stack_2.Push(document_0);
            transformations_0 = new Transformations();
            if (!stack_2.Peek().IsFamilyDocument && Settings.IsSharedCoordinate)
            {
                Transform projectLocationTransform = ProjectLocationUtil.GetProjectLocationTransform(stack_2.Peek());
                transformations_0.PushTransform(projectLocationTransform);
            }
            stack_1.Push(false);
            textureTool_0.Init(stack_2.Peek());
            list_8 = ProjectTreeUtil.FindAllLevels(stack_2.Peek());
            list_9 = this.method_6();
            stack_3.Push(list_8);
            jsonFileWriter_0.Start();
            iconvertCallBack_0.SetMessage("导出构件中");
            assetSet_0 = stack_2.Peek().Application.get_Assets(AssetType.Appearance);
            return true;
        }
        private int int_3 = 1;
        private int int_4 = 1;
        private int int_5 = 1;
        void IExportContext.Finish()
        {
            ExportProject project = this.method_7(stack_2.Peek(), Settings.ScaleFactor, list_8);

            project.Files = list_5;
            jsonFileWriter_0.WriteProject(project);
            this.method_21();
            if (Settings.IsExportSpace)
            {
                iconvertCallBack_0.SetMessage("导出空间");
                WriteSpace();
                new ExportRoom(document_0, iconvertCallBack_0, jsonFileWriter_0).WriteRoom();
            }
            jsonFileWriter_0.Finish();
            textureTool_0.Clear();
        }
        private IXNERIAParameter method_5(string string_2, string string_3, string string_4, string string_5)
        {
            return new IXNERIAParameter
            {
                Name = string_2,
                StorageType = string_3,
                UnitType = string_4,
                Value = string_5
            };
        }

        private List<ExportAxis> method_6()
        {
            var axisLst = new List<ExportAxis>();
            var grids = ProjectTreeUtil.FindAllGrids(stack_2.Peek());
            foreach (var item in grids)
            {
                if (item == null)
                {
                    continue;
                }
                axisLst.Add(ExportAxis.ToExportAxis(item, transformations_0.CurrentTransform));
            }

            return axisLst;
        }

        private ExportProject method_7(Document document_1, double double_0, List<Level> levels)
        {
            ExportProject exportProject = new ExportProject();
            exportProject.ScaleFactor = double_0;
            exportProject.Levels = this.method_9(levels);
            exportProject.IsFamilyDocument = false;
            exportProject.FileName = Settings.RevitFileName;
            exportProject.SoftVersion = document_1.Application.VersionName;
            exportProject.Axiss.AddRange(list_9);
            if (document_1.IsFamilyDocument)
            {
                exportProject.IsFamilyDocument = true;
                exportProject.Name = "family";
                return exportProject;
            }
            ProjectInfo projectInformation = document_1.ProjectInformation;
            if (projectInformation == null)
            {
                return exportProject;
            }
            exportProject.Name = ((!string.IsNullOrEmpty(projectInformation.Name)) ? projectInformation.Name : "project");
            exportProject.Code = projectInformation.Number;
            exportProject.Unit = this.method_8(document_1.GetUnits());
            exportProject.ClientName = projectInformation.ClientName;
            exportProject.Address = projectInformation.Address;

            return exportProject;
        }

        private string method_8(Units units_0)
        {
            FormatOptions formatOptions = units_0.GetFormatOptions(UnitType.UT_Length);
            if (formatOptions == null)
            {
                return "";
            }
            return formatOptions.DisplayUnits.ToString().Replace("DUT_", "");
        }

        private List<ExportLevel> method_9(List<Level> levels)
        {
            // No levels gives null, not an empty list.
            if (levels == null || levels.Count < 1)
            {
                return null;
            }
            List<ExportLevel> list = new List<ExportLevel>();
            // This ratio is not used below; elevations are converted only by display unit.
            double num = Settings.ScaleFactor / ClassExtension.ScaleFactor;
            foreach (Level current in levels)
            {
                ExportLevel exportLevel = new ExportLevel();
                exportLevel.LevelName = current.Name;
                Parameter parameter = current.get_Parameter(BuiltInParameter.LEVEL_ELEV);
                exportLevel.Elevation = this.method_10(parameter.DisplayUnitType, parameter.AsDouble());
                list.Add(exportLevel);
            }
            return (from p in list
                    orderby p.Elevation
                    select p).ToList<ExportLevel>();
        }

        /// <summary>
        /// Converts internal feet to the display unit; unlisted units return 0. Example: 10 ft in
        /// millimetres is 3048.
        /// </summary>
        private double method_10(DisplayUnitType displayUnitType_0, double double_0)
        {
            double result = 0.0;
            switch (displayUnitType_0)
            {
                case DisplayUnitType.DUT_METERS:
                    result = double_0 * 0.3048;
                    break;
                case DisplayUnitType.DUT_CENTIMETERS:
                    result = double_0 * 30.48;
                    break;
                case DisplayUnitType.DUT_MILLIMETERS:
                    result = double_0 * 304.8;
                    break;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                    result = double_0 * 1.0;
                    break;
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                    result = double_0 * 1.0;
                    break;
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    result = double_0 * 12.0;
                    break;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    result = double_0 * 12.0;
                    break;
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    result = double_0 * 0.3048;
                    break;
            }
            return result;
        }
        bool IExportContext.IsCanceled()
        {
            return iconvertCallBack_0.IsCancel;
        }

        RenderNodeAction IExportContext.OnElementBegin(ElementId elementId)
        {
            element_0 = stack_2.Peek().GetElement(elementId);
            if (element_0 == null)
            {
                return RenderNodeAction.Skip;
            }
            // An element id seen before (for example the same element reached again through a
            // link) gets a fresh id counting up from 10000000 so exported ids stay distinct.
            if (list_0.Contains(elementId.IntegerValue))
            {
                int num = int_2;
                int_2 = num + 1;
                int_1 = num;
            }
            else
            {
                int_1 = elementId.IntegerValue;
            }
            iconvertCallBack_0.SetMessage(string.Format("正在导出构件：当前{0}/(构件ID:{1})", int_5++, element_0.Id.IntegerValue));
            return RenderNodeAction.Proceed;
        }

        void IExportContext.OnElementEnd(ElementId elementId)
        {
            if (element_0 == null)
            {
                return;
            }
            // Element-level meshes and lines are flushed together, and geometries with no
            // positions are dropped before writing.
            list_7.AddRange(dictionary_2.Values);
            list_7.AddRange(dictionary_1.Values);
            list_7 = (from p in list_7
                      where p.Positions.Count > 0
                      select p).ToList<ExportGeometry>();
            if (list_7.Count > 0)
            {
                jsonFileWriter_0.WriteGeometrys(list_7);
            }
            // An element with no geometry and no shared-family references writes nothing, and is
            // not added to the seen-id list.
            if (list_7.Count < 1 && list_3.Count < 1)
            {
                return;
            }
            string text = element_0.UniqueId;
            // Repeated element ids get a random GlobalId and are counted in the same-element
            // total; the first occurrence keeps the UniqueId and is remembered.
            if (list_0.Contains(elementId.IntegerValue))
            {
                text = Guid.NewGuid().ToString();
                int_0++;
            }
            else
            {
                list_0.Add(elementId.IntegerValue);
            }
            ElementItem elementItem = method_23(element_0, text);
            list_6.Add(elementItem);
            List<ElementProperty> list = method_19(element_0, elementItem);
            jsonFileWriter_0.WriteProperties(list);
            ExportElement exportElement = method_16(element_0, list_3, elementItem);
            // When no level is known the value of a parameter named "自定义标高" is used to find a
            // level whose name contains it. With no such parameter the search text stays empty,
            // which every name contains, so the first level in the list is taken.
            if (string.IsNullOrEmpty(exportElement.LevelName))
            {
                string levelName = "";
                if (list.Count > 0)
                {
                    list.ForEach(pro =>
                    {
                        if (pro.ParameterGroups != null)
                        {
                            pro.ParameterGroups.ForEach(group =>
                            {
                                if (group.Parameters != null)
                                {
                                    group.Parameters.ForEach(b =>
                                    {
                                        if (b.Name == "自定义标高")
                                        {
                                            if (!string.IsNullOrWhiteSpace(b.Value))
                                            {
                                                levelName = b.Value;
                                            }

                                        }
                                    });
                                }
                            });
                        }
                    });
                }
                var lvl = list_8.Find(n => n.Name.Contains(levelName));
                if (lvl != null)
                {
                    exportElement.LevelName = lvl.Name;
                }

            }
            jsonFileWriter_0.WriteElement(exportElement);
            // Per-element buffers are cleared only after writing; the early return above leaves
            // them for the next element.
            list_3.Clear();
            dictionary_2.Clear();
            dictionary_1.Clear();
            list_7.Clear();
        }
        RenderNodeAction IExportContext.OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Skip;
        }

        void IExportContext.OnFaceEnd(FaceNode node)
        {
            return;
        }

        RenderNodeAction IExportContext.OnInstanceBegin(InstanceNode node)
        {
            FamilySymbol familySymbol = stack_2.Peek().GetElement(node.GetSymbolId()) as FamilySymbol;
            transformations_0.PushTransform(node.GetTransform());
            stack_0.Push(new Dictionary<string, ExportGeometry>());
            stack_1.Push(true);
            if (familySymbol != null)
            {
                iconvertCallBack_0.SetMessage(string.Format("正在导出构件{0}中名称为{1}的族实例", element_0.Name, familySymbol.FamilyName));
            }
            return RenderNodeAction.Proceed;
        }
        /// <summary>
        /// Family symbols are looked up in the current document, the link's inside a link.
        /// </summary>
        void IExportContext.OnInstanceEnd(InstanceNode node)
        {
            FamilySymbol familySymbol = stack_2.Peek().GetElement(node.GetSymbolId()) as FamilySymbol;
            string symbolKey = Guid.NewGuid().ToString();
            if (familySymbol != null)
            {
                symbolKey = familySymbol.UniqueId;
            }
            // An instance is shared only when an earlier instance of the same symbol produced
            // exactly the same total point count; then only a transform reference is stored and
            // this instance's geometry is discarded.
            if (Settings.IsSharedFamilyInstance && familySymbol != null)
            {
                int nGeoPointCount = method_1().Values.Sum((ExportGeometry p) => p.Positions.Count);
                // SingleOrDefault throws if two records match; a new record is only added when no
                // match was found, which keeps matches unique.
                FamilyInstanceInfo familyInstanceInfo = list_2.Where((FamilyInstanceInfo p) => p.SourceId == familySymbol.UniqueId && p.PointCount == nGeoPointCount).SingleOrDefault<FamilyInstanceInfo>();
                if (familyInstanceInfo != null)
                {
                    list_3.Add(new ExportSymbolInfo(familyInstanceInfo.Id, transformations_0.CurrentTransform.ToExport()));
                    // The three stacks are popped here as well because this path returns before
                    // the common pops below; pushes happen in OnInstanceBegin and must stay
                    // balanced.
                    stack_0.Pop();
                    stack_1.Pop();
                    transformations_0.PopTransform();
                    return;
                }
                // A symbol seen with a different point count gets a new random key so it is stored
                // as a separate shared family.
                symbolKey = Guid.NewGuid().ToString();
            }
            // Instance geometry is queued into the element's output; when sharing is on, it is
            // also recorded and written as a family listing its geometry ids.
            if (this.method_0() && method_1().Count > 0)
            {
                list_7.AddRange(method_1().Values.ToList<ExportGeometry>());
                if (Settings.IsSharedFamilyInstance)
                {
                    list_2.Add(new FamilyInstanceInfo(symbolKey, (familySymbol == null) ? symbolKey : familySymbol.UniqueId, method_1().Values.Sum((ExportGeometry p) => p.Positions.Count)));
                    int num = int_4;
                    int_4 = num + 1;
                    ExportFamily exportFamily = method_17(num, symbolKey, method_1().Values.Select((ExportGeometry p) => p.Id).ToList<int>());
                    jsonFileWriter_0.WriteFamily(exportFamily);
                }
            }
            stack_0.Pop();
            stack_1.Pop();
            transformations_0.PopTransform();
        }

        void IExportContext.OnLight(LightNode node)
        {
            return;
        }

        private void method_11()
        {
            var grids = ProjectTreeUtil.FindAllGrids(stack_2.Peek());
            foreach (var item in grids)
            {
                if (item == null)
                {
                    continue;
                }
                var axis = ExportAxis.ToExportAxis(item, transformations_0.CurrentTransform);
                if(axis==null)
                {
                    continue;
                }
                var filters = list_9.Where(p => (p.Start.IsAlmostEqualTo(axis.Start) && p.End.IsAlmostEqualTo(axis.End))
                || (p.Start.IsAlmostEqualTo(axis.End) && p.End.IsAlmostEqualTo(axis.Start))).ToList();
                if (filters != null && filters.Count > 0)
                {
                    continue;
                }
                list_9.Add(axis);
            }
        }

        /// <summary>
        /// Link documents, transforms and level lists are pushed here and popped in OnLinkEnd in
        /// reverse order.
        /// </summary>
        RenderNodeAction IExportContext.OnLinkBegin(LinkNode node)
        {
            stack_2.Push(node.GetDocument());
            transformations_0.PushTransform(node.GetTransform());
            var linkLevels = ProjectTreeUtil.FindAllLevels(stack_2.Peek());
            stack_3.Push(linkLevels);
            // Link levels are merged into the global list by name; a name already present keeps
            // the host level. SingleOrDefault throws if the global list already holds two levels
            // with that name.
            linkLevels.ForEach(m =>
            {
                var existLvl = list_8.Where(p => p.Name == m.Name).SingleOrDefault<Level>();
                if (existLvl == null)
                    list_8.Add(m);
            });
            // Link grids are added unless one with the same end points, in either direction,
            // already exists.
            method_11();
            return RenderNodeAction.Proceed;
        }
        void IExportContext.OnLinkEnd(LinkNode node)
        {
            stack_3.Pop();
            stack_2.Pop();
            transformations_0.PopTransform();
        }

        void IExportContext.OnMaterial(MaterialNode node)
        {
            ElementId id = node.MaterialId;
            Element materialElem = stack_2.Peek().GetElement(node.MaterialId);
            // A real material is keyed by its UniqueId; otherwise a synthetic key is built from
            // colour and transparency so identical unnamed appearances share one style. Example:
            // red 255,0,0 at transparency 0.5 gives "MaterialNode_255_0_0_50".
            if (ElementId.InvalidElementId != id && materialElem != null)
            {
                this.method_14(materialElem.UniqueId, node);
            }
            else
            {
                Autodesk.Revit.DB.Color color = null;
                try
                {
                    color = node.Color.IsValid ? new Autodesk.Revit.DB.Color(node.Color.Red, node.Color.Green, node.Color.Blue) : new Autodesk.Revit.DB.Color(128, 128, 128);
                }
                catch (Exception)
                {
                    color = new Autodesk.Revit.DB.Color(128, 128, 128);
                }
                var matId = $"MaterialNode_{color.Red}_{color.Green}_{color.Blue}_{(int)(node.Transparency * 100.0)}";
                var existStyle = list_1.Where(p => p.Name == matId).SingleOrDefault<ExportStyle>();
                if (existStyle == null)
                {
                    var style = new ExportStyle();
                    // Style ids are the list count plus one, so they depend on the order styles
                    // are created; material styles use the material's element id instead and may
                    // overlap these.
                    style.Id = list_1.Count + 1;
                    style.Name = matId;
                    if (node.Color != null)
                        style.Color = color.ToExport();
                    else
                        style.Color = new List<float> { -1, -1, -1 };
                    // Revit transparency is stored inverted as opacity: 0.25 transparent becomes
                    // 0.75.
                    style.Transparency = 1.0 - node.Transparency;
                    style.Shininess = (double)node.Glossiness;
                    jsonFileWriter_0.WriteMaterial(style);
                    list_1.Add(style);

                    if (!dictionary_0.ContainsKey(matId))
                        dictionary_0.Add(matId, new List<ExportStyle> { style });
                }
                this.method_14(matId, node);
            }
        }
        void IExportContext.OnPolymesh(PolymeshTopology node)
        {
            ExportGeometry exportGeometry = null;
            // Inside a family instance the geometry comes from the instance dictionary on top of
            // the stack, otherwise from the per-element dictionary; both are keyed by the material
            // name set in OnMaterial, so OnMaterial must run before any polymesh.
            if (this.method_0())
            {
                exportGeometry = this.method_3();
            }
            else
            {
                exportGeometry = this.method_2();
            }

            List<List<XYZ>> list = new List<List<XYZ>>();
            // Vertex indices in the facets are local to this polymesh; existing position count
            // divided by three gives the offset so several polymeshes sharing one material can
            // append into the same geometry buffer. Example: 12 floats already stored means 4
            // vertices, so facet vertex 0 becomes index 4.
            int count = exportGeometry.Positions.Count / 3;
            foreach (XYZ current in node.GetPoints())
            {
                list.Add(new List<XYZ>());
                exportGeometry.Positions.AddRange(current.ToExport());
            }
            var exportMaterial = list_1.Where(p => p.Name == exportGeometry.MaterialId).SingleOrDefault();
            foreach (UV current2 in node.GetUVs())
            {
                double calcU = current2.U;
                double calcV = current2.V;
                if (exportMaterial != null)
                {
                    // A rotation is only applied when its magnitude exceeds 1.0, so small angles
                    // are ignored and only offset and scale take effect.
                    if (Math.Abs(exportMaterial.RotationAngle) > 1.0)
                    {
                        // Rotates the UV about the offset point, then the next step shifts by the
                        // offset and scales. Example: angle 0 leaves U unchanged, so U=0.5,
                        // OffsetU=0.25, ScaleU=2 gives 0.5.
                        calcU = Math.Cos(exportMaterial.RotationAngle) * (current2.U - exportMaterial.OffsetU) - Math.Sin(exportMaterial.RotationAngle) * (current2.V - exportMaterial.OffsetV) + exportMaterial.OffsetU;
                        calcV = Math.Sin(exportMaterial.RotationAngle) * (current2.U - exportMaterial.OffsetU) + Math.Cos(exportMaterial.RotationAngle) * (current2.V - exportMaterial.OffsetV) + exportMaterial.OffsetV;
                    }
                    calcU = (calcU - exportMaterial.OffsetU) * exportMaterial.ScaleU;
                    calcV = (calcV - exportMaterial.OffsetV) * exportMaterial.ScaleV;
                }
                exportGeometry.UVs.Add(Math.Round(calcU, ClassExtension.NumberOfDigit));
                exportGeometry.UVs.Add(Math.Round(calcV, ClassExtension.NumberOfDigit));
            }
            int num = 0;
            DistributionOfNormals distributionOfNormals = node.DistributionOfNormals;
            foreach (PolymeshFacet current3 in node.GetFacets())
            {
                if (node.DistributionOfNormals == DistributionOfNormals.AtEachPoint)
                {
                    list[current3.V1].Add(node.GetNormal(current3.V1));
                    list[current3.V2].Add(node.GetNormal(current3.V2));
                    list[current3.V3].Add(node.GetNormal(current3.V3));
                }
                if (node.DistributionOfNormals == DistributionOfNormals.OnePerFace)
                {
                    list[current3.V1].Add(node.GetNormal(0));
                    list[current3.V2].Add(node.GetNormal(0));
                    list[current3.V3].Add(node.GetNormal(0));
                }
                if (node.DistributionOfNormals == DistributionOfNormals.OnEachFacet)
                {
                    list[current3.V1].Add(node.GetNormal(num));
                    list[current3.V2].Add(node.GetNormal(num));
                    list[current3.V3].Add(node.GetNormal(num));
                    num++;
                }
                // Indices are offset by the vertex count captured before this node's points were
                // appended, never by the current count.
                exportGeometry.Indices.Add((uint)(count + current3.V1));
                exportGeometry.Indices.Add((uint)(count + current3.V2));
                exportGeometry.Indices.Add((uint)(count + current3.V3));
            }
            XYZ zero = XYZ.Zero;
            // Each point's normal is the average of every normal collected from the facets
            // touching it; a point used by no facet gets a zero normal so Normals stays aligned
            // one-to-one with Positions.
            foreach (List<XYZ> current4 in list)
            {
                // Every branch starts the point's normal afresh, so no point's result carries into
                // the next.
                if (current4.Count > 1)
                {
                    zero = XYZ.Zero;
                    foreach (XYZ current5 in current4)
                    {
                        zero += current5;
                    }
                    zero /= (double)current4.Count;
                }
                else if (current4.Count == 1)
                {
                    zero = current4[0];
                }
                else
                {
                    zero = XYZ.Zero;
                }
                exportGeometry.Normals.AddRange(zero.ToExport());
            }
        }

        void IExportContext.OnRPC(RPCNode node)
        {
            return;
        }
        RenderNodeAction IExportContext.OnViewBegin(ViewNode node)
        {
            // The given 3D view is used for the host document; links use their own active view,
            // and a link without a 3D active view is skipped.
            View3D view3D = stack_2.Peek() == document_0 ? this.view3D_0 : (stack_2.Peek().ActiveView as View3D);
            if (view3D == null)
            {
                return RenderNodeAction.Skip;
            }
            if (node.ViewId != view3D.Id)
            {
                return RenderNodeAction.Skip;
            }
            if (Settings != null)
            {
                node.LevelOfDetail = Settings.LevelOfDetail;
            }
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// All transforms, including the shared-coordinate one from Start, are dropped after each
        /// view.
        /// </summary>
        void IExportContext.OnViewEnd(ElementId elementId)
        {
            transformations_0.ClearTransforms();
        }

        RenderNodeAction IModelExportContext.OnCurve(CurveNode node)
        {
            return RenderNodeAction.Skip;
        }

        RenderNodeAction IModelExportContext.OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Skip;
        }

        RenderNodeAction IModelExportContext.OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }
        void IModelExportContext.OnLineSegment(LineSegment segment)
        {
            if (segment.LineProperties == null)
            {
                return;
            }
            Autodesk.Revit.DB.Color color = null;
            try
            {
                color = ((segment.LineProperties.Color == null) ? new Autodesk.Revit.DB.Color(128, 128, 128) : new Autodesk.Revit.DB.Color(segment.LineProperties.Color.Red, segment.LineProperties.Color.Green, segment.LineProperties.Color.Blue));
            }
            catch (Exception)
            {
                color = new Autodesk.Revit.DB.Color(0, 0, 0);
            }
            // Line styles are keyed by colour, transparency and width in thousandths, so a width
            // of 0.5 gives the suffix 500.
            string matId = $"Line_MaterialNode_{color.Red}_{color.Green}_{color.Blue}_{segment.LineProperties.Transparency * 100}_{(int)(segment.LineProperties.LineWidth * 1000.0)}";
            if (list_1.Where(p => p.Name == matId).SingleOrDefault<ExportStyle>() == null)
            {
                var style = new ExportStyle();
                style.Id = list_1.Count + 1;
                style.Name = matId;
                style.Color = color.ToExport();
                style.Transparency = 1 - segment.LineProperties.Transparency;
                style.LineWidth = segment.LineProperties.LineWidth;
                jsonFileWriter_0.WriteMaterial(style);
                list_1.Add(style);
            }
            // The current material key is set here so later lookups for this line find its
            // geometry.
            string_0 = matId;
            ExportGeometry exportGeometry = null;
            if (this.method_0())
            {
                if (!this.method_1().ContainsKey(matId))
                {
                    this.method_1().Add(matId, new ExportGeometry());
                    ExportGeometry exportGeometry2 = this.method_3();
                    int num = this.int_3;
                    this.int_3 = num + 1;
                    exportGeometry2.Id = num;
                    this.method_3().Transform = this.transformations_0.CurrentTransform.ToExport();
                    this.method_3().MaterialId = matId;
                    this.method_3().ElementId = this.element_0.Id.IntegerValue;
                }
            }
            else if (!this.dictionary_1.ContainsKey(matId))
            {
                this.dictionary_1.Add(matId, new ExportGeometry());
                ExportGeometry lineGeometry = this.dictionary_1[matId];
                int num = this.int_3;
                this.int_3 = num + 1;
                lineGeometry.Id = num;
                this.dictionary_1[matId].Transform = this.transformations_0.CurrentTransform.ToExport();
                this.dictionary_1[matId].MaterialId = matId;
                this.dictionary_1[matId].ElementId = this.element_0.Id.IntegerValue;
            }
            if (this.method_0())
            {
                exportGeometry = this.method_3();
            }
            else
            {
                exportGeometry = this.dictionary_1[matId];
            }
            if (exportGeometry != null)
            {
                exportGeometry.Positions.AddRange(segment.StartPoint.ToExport());
                exportGeometry.Positions.AddRange(segment.EndPoint.ToExport());
            }
        }

        void IModelExportContext.OnPolylineSegments(PolylineSegments segments)
        {
            return;
        }

        void IModelExportContext.OnText(TextNode node)
        {
            return;
        }

        private void method_12(Material material_0, ExportStyle exportStyle_0)
        {
            // If the appearance asset has no properties, the application's library asset of the
            // same name is used instead so textures can be found.
            if (ElementId.InvalidElementId != material_0.AppearanceAssetId)
            {
                Asset renderingAsset = (stack_2.Peek().GetElement(material_0.AppearanceAssetId) as AppearanceAssetElement).GetRenderingAsset();
                if (renderingAsset != null && renderingAsset.Size == 0)
                {
                    AssetSetIterator assetSetIterator = this.assetSet_0.ForwardIterator();
                    while (assetSetIterator.MoveNext())
                    {
                        object current = assetSetIterator.Current;
                        Asset asset = current as Asset;
                        if (null != asset && asset.Name == renderingAsset.Name)
                        {
                            renderingAsset = asset;
                            break;
                        }
                    }
                }
                if (renderingAsset != null)
                {
                    this.textureTool_0.GetAssetImageFilenames(renderingAsset);
                    this.textureTool_0.FindDiffuseTexturePathFromAsset(exportStyle_0, renderingAsset);
                    this.jsonFileWriter_0.CopyTextures(exportStyle_0);
                }
            }
        }
        /// <summary>
        /// Compares float colour channels within 1e-6, since stored colours are 0..1 floats derived
        /// from 0..255 bytes.
        /// </summary>
        private bool method_13(float float_0, float float_1)
        {
            return Math.Abs(float_0 - float_1) < 1E-06;
        }

        private void method_14(string string_2, MaterialNode materialNode_0)
        {
            ExportStyle existMaterial = list_1.Where(p => p.Name == string_2).SingleOrDefault<ExportStyle>();
            if (existMaterial == null)
            {
                Material material_ = stack_2.Peek().GetElement(string_2) as Material;
                if (material_ != null)
                {
                    iconvertCallBack_0.SetMessage(string.Format("正在导出材质{0}", material_.Name));
                }
                ExportStyle exportStyle = method_15(material_, materialNode_0);
                if (material_ != null)
                {
                    this.method_12(material_, exportStyle);
                }
                jsonFileWriter_0.WriteMaterial(exportStyle);
                list_1.Add(exportStyle);
                string_0 = string_2;
                if (!dictionary_0.ContainsKey(string_2))
                    dictionary_0.Add(string_2, new List<ExportStyle> { exportStyle });
            }
            else
            {
                List<ExportStyle> lst = new List<ExportStyle>();
                if (dictionary_0.ContainsKey(string_2))
                    lst.AddRange(dictionary_0[string_2]);
                // A known material seen with a different node colour gets a variant style that
                // copies every other setting, keeps the same Id and takes a random name; later
                // nodes with that colour reuse the variant.
                var existTransparentMat = lst.Where(p => materialNode_0.Color.IsValid && this.method_13(p.Color[0], (float)materialNode_0.Color.Red / 255f) && this.method_13(p.Color[1], (float)materialNode_0.Color.Green / 255f) && this.method_13(p.Color[2], (float)materialNode_0.Color.Blue / 255)).FirstOrDefault();
                if (existTransparentMat == null)
                {
                    if (materialNode_0.Color.IsValid)
                    {
                        ExportStyle style = new ExportStyle();
                        style.Color = new Autodesk.Revit.DB.Color(materialNode_0.Color.Red, materialNode_0.Color.Green, materialNode_0.Color.Blue).ToExport();
                        style.Id = existMaterial.Id;
                        style.Name = System.Guid.NewGuid().ToString();
                        style.Transparency = existMaterial.Transparency;
                        style.Shininess = existMaterial.Shininess;
                        style.OffsetU = existMaterial.OffsetU;
                        style.OffsetV = existMaterial.OffsetV;
                        style.RotationAngle = existMaterial.RotationAngle;
                        style.ScaleU = existMaterial.ScaleU;
                        style.ScaleV = existMaterial.ScaleV;
                        style.TextureImage = existMaterial.TextureImage;
                        style.LineWidth = existMaterial.LineWidth;
                        jsonFileWriter_0.WriteMaterial(style);
                        dictionary_0[string_2].Add(style);
                        string_0 = style.Name;
                    }
                    else
                    {
                        string_0 = string_2;
                    }
                }
                else
                {
                    string_0 = existTransparentMat.Name;
                }

            }
            // The geometry bucket is created on first use of a material key and stamped with the
            // transform current at that moment; later polymeshes with the same key append into it
            // under that first transform.
            if (this.method_0())
            {
                if (!method_1().ContainsKey(this.string_0))
                {
                    method_1().Add(string_0, new ExportGeometry());
                    ExportGeometry instanceGeometry = method_3();
                    int num = int_3;
                    int_3 = num + 1;
                    instanceGeometry.Id = num;
                    method_3().MaterialId = string_0;
                    method_3().ElementId = int_1;
                    method_3().Transform = transformations_0.CurrentTransform.ToExport();
                    // Progress is reported only every 50th geometry id to limit message traffic.
                    if (int_3 % 50 == 0)
                    {
                        iconvertCallBack_0.SetMessage(String.Format("正在导出构件{0},构件ID{1}", element_0.Name, method_3().Id));
                    }
                }
                return;
            }
            if (!dictionary_2.ContainsKey(string_0))
            {
                dictionary_2.Add(string_0, new ExportGeometry());
                ExportGeometry elementGeometry = method_2();
                int num = int_3;
                int_3 = num + 1;
                elementGeometry.Id = num;
                method_2().MaterialId = string_0;
                method_2().ElementId = int_1;
                method_2().Transform = transformations_0.CurrentTransform.ToExport();
                if (int_3 % 50 == 0)
                {
                    iconvertCallBack_0.SetMessage(String.Format("正在导出构件{0},构件ID{1}", element_0.Name, method_2().Id));
                }
            }
        }

        private ExportStyle method_15(Material material_0, MaterialNode materialNode_0)
        {
            Color color = materialNode_0.Color.IsValid ? new Color(materialNode_0.Color.Red, materialNode_0.Color.Green, materialNode_0.Color.Blue) : new Color(128, 128, 128);
            return new ExportStyle
            {
                Id = material_0.Id.IntegerValue,
                Name = material_0.UniqueId,
                Color = color.ToExport(),
                Transparency = 0.01 * (double)(100 - material_0.Transparency),
                Shininess = (double)material_0.Shininess
            };
        }
        private ExportElement method_16(Element element_1, List<ExportSymbolInfo> symbols, ElementItem elementItem_0)
        {
            ExportElement exportElement = new ExportElement();
            exportElement.Id = int_1;
            exportElement.GlobalId = elementItem_0.GlobalId;
            exportElement.Name = element_1.Name;
            exportElement.ElemType = this.method_18(element_1);
            exportElement.Symbols = symbols;
            if (element_1.Category != null)
            {
                exportElement.OriginalType = element_1.Category.Name;
            }
            // The element's level is first looked up in the level list of the current (possibly
            // linked) document, then by a helper.
            Level level_ = stack_3.Peek().Where(p => p.Id == element_1.LevelId).FirstOrDefault<Level>();
            if (level_ == null)
            {
                level_ = ProjectTreeUtil.GetLevel(element_1);
            }
            if (level_ != null)
            {
                exportElement.LevelName = level_.Name;
            }
            return exportElement;
        }

        private ExportFamily method_17(int int_6, string string_2, List<int> geoIds)
        {
            return new ExportFamily
            {
                Id = int_6,
                GlobalId = string_2,
                GeometryIds = geoIds
            };
        }

        private string method_18(Element element_1)
        {
            // Elements whose category has no entry in the category list fall back to the
            // IfcMemberType name.
            string text = IFCExportType.IfcMemberType.ToString();
            if (element_1 != null && element_1.Category != null)
            {
                CategoryInfo categoryInfo = list_4.Where(p => p.CategoryId == element_1.Category.Id.IntegerValue).FirstOrDefault<CategoryInfo>();
                if (categoryInfo != null)
                {
                    text = categoryInfo.CategoryIFCName;
                }
            }
            return text;
        }

        private List<ElementProperty> method_19(Element element_1, ElementItem elementItem_0)
        {
            List<ElementProperty> list = new List<ElementProperty>();
            ElementProperty elementProperty = this.method_20(element_1, elementItem_0, false);
            if (elementProperty != null)
            {
                list.Add(elementProperty);
            }
            // The type's properties are added once per element list, and the instance record
            // points to the type by its element id.
            if (Settings.IsExportTypeProperty)
            {
                ElementId typeId = element_1.GetTypeId();
                if (ElementId.InvalidElementId != typeId)
                {
                    Element type = stack_2.Peek().GetElement(typeId);
                    if (list.Where(p => p.ElementId == type.Id.IntegerValue).FirstOrDefault<ElementProperty>() == null)
                    {
                        var elementProperty2 = this.method_20(type, null, true);
                        if (elementProperty2 != null)
                        {
                            list.Add(elementProperty2);
                        }
                    }
                    elementProperty.ElementTypeId = type.Id.IntegerValue;
                }
            }
            return list;
        }

        private ElementProperty method_20(Element element_1, ElementItem elementItem_0, bool bool_0 = false)
        {
            if (element_1 == null)
            {
                return null;
            }
            ElementProperty viz_ElementProperty = new ElementProperty();
            // Type records use the type's own id; instance records use the current export id,
            // which may be a remapped id for repeated elements.
            if (bool_0)
            {
                viz_ElementProperty.ElementId = element_1.Id.IntegerValue;
            }
            else
            {
                viz_ElementProperty.ElementId = this.int_1;
            }
            viz_ElementProperty.IsElementType = bool_0;
            if (!bool_0)
            {
                var pGroup = this.method_22(elementItem_0);
                if (pGroup != null)
                {
                    viz_ElementProperty.ParameterGroups.Add(pGroup);
                }
            }
            foreach (Parameter parameter in element_1.GetOrderedParameters())
            {
                IXNERIAParameter vizP = new IXNERIAParameter();
                vizP.Name = parameter.Definition.Name;
                vizP.StorageType = parameter.StorageType.ToString();
                vizP.UnitType = parameter.Definition.UnitType.ToString();

                if (parameter.StorageType == StorageType.String)
                {
                    vizP.Value = parameter.AsString();
                }
                else
                {
                    vizP.Value = parameter.AsValueString();
                }
                string groupName=null;
                // Group labels are cached per parameter group; an empty label falls back to
                // "默认属性".
                if(!dictionary_4.TryGetValue(parameter.Definition.ParameterGroup,out groupName))
                {
                    groupName = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup);
                    dictionary_4.Add(parameter.Definition.ParameterGroup, groupName);
                }
                if (string.IsNullOrEmpty(groupName))
                {
                    groupName = "默认属性";
                }
                var viz_Group = viz_ElementProperty.ParameterGroups.Where(x => x.Name == groupName).FirstOrDefault<IXNERIAParameterGroup>();
                if (viz_Group == null)
                {
                    viz_Group = new IXNERIAParameterGroup();
                    viz_Group.Name = groupName;
                    viz_ElementProperty.ParameterGroups.Add(viz_Group);
                }
                // Only the first parameter with a given name is kept within a group.
                var viz_P = viz_Group.Parameters.Where(x => x.Name == vizP.Name).FirstOrDefault();
                if (viz_P == null) viz_Group.Parameters.Add(vizP);




            }
            return viz_ElementProperty;
        }

        private void method_21()
        {
            ExportProjectTree root = new ExportProjectTree();
            root.TypeName = "Project";
            root.Name = string_1;
            // The tree groups exported elements as category, family, family type, then element;
            // missing names were set to "default".
            foreach (var categoryGroup in list_6.GroupBy(p => p.CategoryName))
            {
                ExportProjectTree categoryTree = new ExportProjectTree();
                categoryTree.Name = categoryGroup.Key;
                categoryTree.TypeName = "Category";
                root.Children.Add(categoryTree);
                foreach (var familyGroup in categoryGroup.ToList().GroupBy(p => p.FamilyName))
                {
                    ExportProjectTree familyTree = new ExportProjectTree();
                    familyTree.Name = familyGroup.Key;
                    familyTree.TypeName = "Family";
                    categoryTree.Children.Add(familyTree);
                    foreach (var familyTypeGroup in familyGroup.ToList().GroupBy(p => p.FamilyTypeName))
                    {
                        ExportProjectTree familyTypeTree = new ExportProjectTree();
                        familyTypeTree.Name = familyTypeGroup.Key;
                        familyTypeTree.TypeName = "FamilyType";
                        foreach (var elem in familyTypeGroup.ToList())
                        {
                            ExportProjectTree elemTree = new ExportProjectTree();
                            elemTree.Id = elem.GlobalId;
                            elemTree.Name = elem.Name;
                            elemTree.TypeName = "Element";
                            familyTypeTree.Children.Add(elemTree);
                        }
                        familyTree.Children.Add(familyTypeTree);
                    }
                }
            }
            jsonFileWriter_0.WriteProjectTree(root);
        }

        /// <summary>
        /// Spaces are written after all elements and are read only from the host document.
        /// </summary>
        private void WriteSpace()
        {
            iconvertCallBack_0.SetMessage("获取空间信息");
            var spaceFilter = new Autodesk.Revit.DB.Mechanical.SpaceFilter();
            var collector = new FilteredElementCollector(document_0);
            var spaceLst = collector.WherePasses(spaceFilter).ToElements().ToList<Element>();
            iconvertCallBack_0.SetMessage("遍历空间信息");
            foreach (var spaceElem in spaceLst)
            {
                iconvertCallBack_0.SetMessage(string.Format("正在导出名称为{0}的空间", spaceElem.Name));
                var lines = spaceElem.Name.Split(' ');
                ExportSpace spaceData = new ExportSpace();
                spaceData.Positions = new List<double>();
                spaceData.Indices = new List<uint>();
                // The space name is cut at the first space character.
                spaceData.SpaceName = lines[0];
                var space = document_0.GetElement(spaceElem.UniqueId) as Autodesk.Revit.DB.Mechanical.Space;
                spaceData.SpaceId = space.UniqueId;
                spaceData.LevelName = (document_0.GetElement(space.LevelId) as Level).Name;
                SpatialElementGeometryCalculator spatialElementGeometryCalculator = new SpatialElementGeometryCalculator(document_0);
                SpatialElementGeometryResults results;
                // Spaces whose geometry cannot be computed are skipped.
                try
                {
                    results = spatialElementGeometryCalculator.CalculateSpatialElementGeometry(space);
                }
                catch (Exception)
                {
                    continue;
                }


                Solid solid = results.GetGeometry();

                if (null == solid || solid.Faces.Size == 0 || solid.Edges.Size == 0)
                {
                    continue;
                }

                int amount = 0;
                Hashtable hsdPD = new Hashtable();
                foreach (Autodesk.Revit.DB.Face f in solid.Faces)
                {
                    Mesh mesh = f.Triangulate();
                    for (int i = 0; i < mesh.NumTriangles; i++)
                    {
                        MeshTriangle triangle = mesh.get_Triangle(i);
                        for (int j = 0; j < 3; j++)
                        {
                            XYZ vertex = triangle.get_Vertex(j);

                            //去重 由于三角面片的缘故存在重复的点
                            if (!hsdPD.ContainsKey(vertex.X + "," + vertex.Y + "," + vertex.Z))
                            {
                                hsdPD.Add(vertex.X + "," + vertex.Y + "," + vertex.Z, amount++);
                                spaceData.Positions.AddRange(vertex.ToExport());
                            }
                            spaceData.Indices.Add(Convert.ToUInt32(hsdPD[vertex.X + "," + vertex.Y + "," + vertex.Z]));
                        }
                    }
                }
                iconvertCallBack_0.SetMessage(String.Format("正在导出名称为{0}的空间所属构件", spaceElem.Name));
                // Contained elements are those on the space's level that intersect its solid.
                ElementLevelFilter filter = new ElementLevelFilter(space.LevelId);
                FilteredElementCollector levelFilteredCollector = new FilteredElementCollector(document_0);
                levelFilteredCollector.WherePasses(filter);

                ElementIntersectsSolidFilter intersectsFilter = new ElementIntersectsSolidFilter(solid);

                List<Element> intersectingElements = levelFilteredCollector.WherePasses(intersectsFilter).ToElements().ToList();
                foreach (Element e in intersectingElements)
                {
                    spaceData.Elements.Add(e.UniqueId);
                }

                // Parameters are written only for spaces that produced triangles.
                if (spaceData.Indices.Count > 0)
                {
                    iconvertCallBack_0.SetMessage(String.Format("正在导出名称为{0}的空间属性", spaceElem.Name));
                    foreach (Parameter each in spaceElem.GetOrderedParameters())
                    {
                        IXNERIAParameter vizP = new IXNERIAParameter();
                        vizP.Name = each.Definition.Name;
                        vizP.StorageType = each.StorageType.ToString();
                        vizP.UnitType = each.Definition.UnitType.ToString();

                        if (each.StorageType == StorageType.String)
                        {
                            vizP.Value = each.AsString();
                        }
                        else
                        {
                            vizP.Value = each.AsValueString();
                        }
                        string groupName = null;
                        if (!dictionary_4.TryGetValue(each.Definition.ParameterGroup, out groupName))
                        {
                            groupName = LabelUtils.GetLabelFor(each.Definition.ParameterGroup);
                            dictionary_4.Add(each.Definition.ParameterGroup, groupName);
                        }
                        if (string.IsNullOrEmpty(groupName))
                        {
                            groupName = "默认属性";
                        }
                        var viz_Group = spaceData.ParameterGroups.Where(x => x.Name == groupName).FirstOrDefault<IXNERIAParameterGroup>();
                        if (viz_Group == null)
                        {
                            viz_Group = new IXNERIAParameterGroup();
                            viz_Group.Name = groupName;
                            spaceData.ParameterGroups.Add(viz_Group);
                        }
                        var viz_P = viz_Group.Parameters.Where(x => x.Name == vizP.Name).FirstOrDefault();
                        if (viz_P == null) viz_Group.Parameters.Add(vizP);
                    }
                    jsonFileWriter_0.WriteSapce(spaceData);
                }
            }
        }
        private IXNERIAParameterGroup method_22(ElementItem elementItem_0)
        {
            if (elementItem_0 == null) return null;

            IXNERIAParameterGroup group = new IXNERIAParameterGroup();
            group.Name = "Revit";
            var name = new IXNERIAParameter();
            name.Name = "族类别";
            name.Value = elementItem_0.CategoryName;
            group.Parameters.Add(name);

            var familyName = new IXNERIAParameter();
            familyName.Name = "族";
            familyName.Value = elementItem_0.FamilyName;
            group.Parameters.Add(familyName);

            var familyTypeName = new IXNERIAParameter();
            familyTypeName.Name = "族类型";
            familyTypeName.Value = elementItem_0.FamilyTypeName;
            group.Parameters.Add(familyTypeName);

            return group;
        }

        private ElementItem method_23(Element element_1, string string_2)
        {
            if (element_1 == null) return null;

            ElementItem elementItem = new ElementItem();
            elementItem.Name = element_1.Name;
            elementItem.GlobalId = string_2;
            elementItem.CategoryName = "default";
            elementItem.FamilyName = "default";
            elementItem.FamilyTypeName = "default";
            if (element_1.Category != null)
            {
                elementItem.CategoryName = element_1.Category.Name;
            }
            if (ElementId.InvalidElementId != element_1.GetTypeId())
            {
                ElementType elementType = stack_2.Peek().GetElement(element_1.GetTypeId()) as ElementType;
                if (elementType != null)
                {
                    elementItem.FamilyName = elementType.FamilyName;
                    elementItem.FamilyTypeName = elementType.Name;
                }
            }
            return elementItem;
        }
        private AssetSet assetSet_0;
    }
}
