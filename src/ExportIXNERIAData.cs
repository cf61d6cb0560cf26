/*
 * Walks a Revit 3D view through the custom export callbacks and streams what it finds to a
 * JsonFileWriter. Materials become styles, triangle meshes and line segments become geometries
 * grouped by style key, and each finished element becomes an element record with its properties.
 * Start must run before any other callback: it creates the per-run collections and pushes the main
 * document, its levels and an optional shared-coordinate transform. Finish then writes the project
 * record and tree, plus spaces and rooms when enabled. Stacks of documents, transforms, level
 * lists, instance flags and per-instance geometry dictionaries track nesting through links and
 * family instances; each is pushed on a Begin callback and popped on the matching End. With
 * sharing enabled, repeated family instances can be written once and then referenced by transform.
 */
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
    /// <summary>
    /// Every callback reads and changes the same fields, so the methods rely on the exporter
    /// calling them in its Begin/End nesting order.
    /// </summary>
    public class ExportIXNERIAData : IModelExportContext
    {
        private readonly Document _document;
        private readonly View3D _view3D;
        /// <summary>
        /// Must be assigned before Start. Start, Finish, OnInstanceEnd and GetProperties read it
        /// without a null check; only OnViewBegin tolerates null.
        /// </summary>
        public ExportSettings Settings { get; set; }
        /// <summary>
        /// Integer ids of elements that already produced an element record in this run.
        /// OnElementBegin and OnElementEnd use it to tell a repeat visit of an id from a first one.
        /// </summary>
        private List<int> _exportedElementIds;
        /// <summary>
        /// Counts element records written for an id already in _exportedElementIds; exposed through
        /// GetSameElementCount.
        /// </summary>
        private int _sameElementCount;
        /// <summary>
        /// Every style written so far, searched by Name. Synthetic styles take their Id from this
        /// list's count plus one.
        /// </summary>
        private List<ExportStyle> _styles;
        /// <summary>
        /// Maps a base material key to the styles written under it. The first entry is the base
        /// style; later entries are colour variants made by SetMaterial.
        /// </summary>
        private Dictionary<string, List<ExportStyle>> _materialStyles;
        private readonly Dictionary<int, RoomColor> _roomColors = new Dictionary<int, RoomColor>();
        /// <summary>
        /// Instances already written as shared families, matched by symbol UniqueId and total
        /// position count; filled only when Settings.IsSharedFamilyInstance is on.
        /// </summary>
        private List<FamilyInstanceInfo> _familyInstances;
        /// <summary>
        /// References to shared family geometry gathered while the current element is walked. They
        /// are attached to its element record and cleared in OnElementEnd.
        /// </summary>
        private List<ExportSymbolInfo> _symbols;
        private readonly List<CategoryInfo> _categories;
        private readonly List<ExportFileInfo> _files;
        /// <summary>
        /// One entry per written element record, kept until Finish so WriteProjectTree can group
        /// them.
        /// </summary>
        private List<ElementItem> _elementItems;
        /// <summary>
        /// Per-element staging list. OnInstanceEnd adds instance geometries, and OnElementEnd adds
        /// the element and line geometries, writes them, then clears the list.
        /// </summary>
        private List<ExportGeometry> _geometries;
        /// <summary>
        /// Line-segment geometry met outside any instance, keyed by line style key and emptied
        /// after each element.
        /// </summary>
        private Dictionary<string, ExportGeometry> _lineGeometries;
        /// <summary>
        /// Mesh geometry met outside any instance, keyed by style key and emptied after each
        /// element.
        /// </summary>
        private Dictionary<string, ExportGeometry> _elementGeometries;
        /// <summary>
        /// One dictionary per open family instance, pushed in OnInstanceBegin and popped in
        /// OnInstanceEnd, so nested instances fill their own buckets.
        /// </summary>
        private Stack<Dictionary<string, ExportGeometry>> _instanceGeometries;
        /// <summary>
        /// Style key chosen by the latest OnMaterial or OnLineSegment. The Current*Geometry helpers
        /// index with it, so mesh data goes to the bucket of the last material seen.
        /// </summary>
        private string _materialKey;
        /// <summary>
        /// Id written for the current element: its Revit integer id, or a remapped one from
        /// _nextRemappedId when that id was already exported.
        /// </summary>
        private int _elementId;
        /// <summary>
        /// The bottom entry is the false pushed in Start, and each open instance pushes true, so
        /// Peek tells whether the walk is inside any instance.
        /// </summary>
        private Stack<bool> _inInstance;
        /// <summary>
        /// The main document sits at the bottom, with a linked document on top while its link is
        /// open. Element, type and material lookups all go to the top entry.
        /// </summary>
        private readonly Stack<Document> _documents;
        private readonly JsonFileWriter _jsonFileWriter;
        /// <summary>
        /// Holds the shared-coordinate transform from Start, then link and instance transforms.
        /// CurrentTransform is stamped onto each geometry when it is created.
        /// </summary>
        private Transformations _transformations;
        private readonly IConvertCallBack _convertCallBack;
        private readonly TextureTool _textureTool;
        private readonly string _projectName;
        private Element _element;
        /// <summary>
        /// Cache of parameter group labels, shared by GetProperty and WriteSpace so LabelUtils is
        /// asked once per group.
        /// </summary>
        private Dictionary<BuiltInParameterGroup, string> _groupLabels;
        /// <summary>
        /// Levels of the main document, extended in OnLinkBegin with linked levels whose names are
        /// new. This same list object is also the bottom entry of _documentLevels.
        /// </summary>
        private List<Level> _levels;
        /// <summary>
        /// Grid axes converted with the transform current at the time. Linked grids are added only
        /// when no existing axis has the same end points in either direction.
        /// </summary>
        private List<ExportAxis> _axes;
        /// <summary>
        /// Level lists stacked in step with _documents; CreateElement searches the top list by
        /// LevelId.
        /// </summary>
        private Stack<List<Level>> _documentLevels;
        private bool IsInInstance()
        {
            return _inInstance.Peek();
        }

        private Dictionary<string, ExportGeometry> CurrentInstanceGeometries()
        {
            return _instanceGeometries.Peek();
        }

        /// <summary>
        /// Throws KeyNotFoundException unless a bucket for _materialKey already exists; SetMaterial
        /// creates it for mesh geometry.
        /// </summary>
        private ExportGeometry CurrentElementGeometry()
        {
            return _elementGeometries[_materialKey];
        }
        /// <summary>
        /// The same lookup against the innermost instance's dictionary; SetMaterial or
        /// OnLineSegment must have created the bucket first.
        /// </summary>
        private ExportGeometry CurrentInstanceGeometry()
        {
            return CurrentInstanceGeometries()[_materialKey];
        }
        /// <summary>
        /// Only stores its inputs and creates the texture tool and the writer for the output path.
        /// All per-run collections are built in Start, so no callback may run before it.
        /// </summary>
        public ExportIXNERIAData(Document doc, View3D view, string path, List<CategoryInfo> categoryList, string projectName, List<ExportFileInfo> filelist, IConvertCallBack convertCallBack, Dictionary<int, RoomColor> colorMap)
        {
            _document = doc;
            _view3D = view;
            _categories = categoryList;
            _convertCallBack = convertCallBack;
            _projectName = projectName;
            _documents = new Stack<Document>();
            _textureTool = new TextureTool();
            _jsonFileWriter = new JsonFileWriter(path);
            _files = filelist;
            // Replaces the dictionary from the field initializer with the caller's map.
            _roomColors = colorMap;
        }
        /// <summary>
        /// Ids handed to elements whose Revit id was already exported, counting up from 10000000.
        /// Like _nextGeometryId and _nextFamilyId, it is set only by its initializer, so Start does
        /// not reset it.
        /// </summary>
        private int _nextRemappedId = 10000000;
        public int GetSameElementCount()
        {
            return _sameElementCount;
        }
        bool IExportContext.Start()
        {
            _elementNumber = 1;
            _sameElementCount = 0;
            _exportedElementIds = new List<int>();
            _styles = new List<ExportStyle>();
            _materialStyles = new Dictionary<string, List<ExportStyle>>();
            _symbols = new List<ExportSymbolInfo>();
            _inInstance = new Stack<bool>();
            _instanceGeometries = new Stack<Dictionary<string, ExportGeometry>>();
            _lineGeometries = new Dictionary<string, ExportGeometry>();
            _elementGeometries = new Dictionary<string, ExportGeometry>();
            _familyInstances = new List<FamilyInstanceInfo>();
            _geometries = new List<ExportGeometry>();
            _groupLabels = new Dictionary<BuiltInParameterGroup, string>();
            _elementItems = new List<ElementItem>();
            _documentLevels = new Stack<List<Level>>();
            _axes = new List<ExportAxis>();
            _documents.Clear();
            _documents.Push(_document);
            _transformations = new Transformations();
            // Shared coordinates apply only to project documents. The project location transform
            // is pushed first, before any link or instance transform.
            if (!_documents.Peek().IsFamilyDocument && Settings.IsSharedCoordinate)
            {
                Transform projectLocationTransform = ProjectLocationUtil.GetProjectLocationTransform(_documents.Peek());
                _transformations.PushTransform(projectLocationTransform);
            }
            _inInstance.Push(false);
            _textureTool.Init(_documents.Peek());
            _levels = ProjectTreeUtil.FindAllLevels(_documents.Peek());
            // GetAxes runs after the optional push, so main-document grids use the same transform
            // as geometry.
            _axes = this.GetAxes();
            // Pushes the very list held in _levels, so link levels merged into _levels later also
            // show up here.
            _documentLevels.Push(_levels);
            _jsonFileWriter.Start();
            _convertCallBack.SetMessage("导出构件中");
            // Library appearance assets, used by SetTexture to replace rendering assets that come
            // back empty.
            _appearanceAssets = _documents.Peek().Application.get_Assets(AssetType.Appearance);
            return true;
        }
        private int _nextGeometryId = 1;
        private int _nextFamilyId = 1;
        private int _elementNumber = 1;
        void IExportContext.Finish()
        {
            // Reads _documents.Peek(), which is the main document again once every link has been
            // popped.
            ExportProject project = this.GetProject(_documents.Peek(), Settings.ScaleFactor, _levels);

            project.Files = _files;
            _jsonFileWriter.WriteProject(project);
            this.WriteProjectTree();
            // Spaces and rooms are written after the project record and tree but before the writer
            // is finished, and room export shares the same writer.
            if (Settings.IsExportSpace)
            {
                _convertCallBack.SetMessage("导出空间");
                WriteSpace();
                new ExportRoom(_document, _convertCallBack, _jsonFileWriter).WriteRoom();
            }
            _jsonFileWriter.Finish();
            _textureTool.Clear();
        }
        private IXNERIAParameter CreateParameter(string name, string storageType, string unitType, string value)
        {
            return new IXNERIAParameter
            {
                Name = name,
                StorageType = storageType,
                UnitType = unitType,
                Value = value
            };
        }

        /// <summary>
        /// Skips null grids. Unlike AddLinkAxes, it does not compare the main document's axes with
        /// each other.
        /// </summary>
        private List<ExportAxis> GetAxes()
        {
            var axisLst = new List<ExportAxis>();
            var grids = ProjectTreeUtil.FindAllGrids(_documents.Peek());
            foreach (var item in grids)
            {
                if (item == null)
                {
                    continue;
                }
                axisLst.Add(ExportAxis.ToExportAxis(item, _transformations.CurrentTransform));
            }

            return axisLst;
        }

        /// <summary>
        /// Family documents get the fixed name "family" and return before project information is
        /// read. A project with no ProjectInformation keeps only the common fields, and an empty
        /// project name falls back to "project".
        /// </summary>
        private ExportProject GetProject(Document document, double scaleFactor, List<Level> levels)
        {
            ExportProject exportProject = new ExportProject();
            exportProject.ScaleFactor = scaleFactor;
            exportProject.Levels = this.GetLevels(levels);
            exportProject.IsFamilyDocument = false;
            exportProject.FileName = Settings.RevitFileName;
            exportProject.SoftVersion = document.Application.VersionName;
            exportProject.Axiss.AddRange(_axes);
            if (document.IsFamilyDocument)
            {
                exportProject.IsFamilyDocument = true;
                exportProject.Name = "family";
                return exportProject;
            }
            ProjectInfo projectInformation = document.ProjectInformation;
            if (projectInformation == null)
            {
                return exportProject;
            }
            exportProject.Name = ((!string.IsNullOrEmpty(projectInformation.Name)) ? projectInformation.Name : "project");
            exportProject.Code = projectInformation.Number;
            exportProject.Unit = this.GetLengthUnit(document.GetUnits());
            exportProject.ClientName = projectInformation.ClientName;
            exportProject.Address = projectInformation.Address;

            return exportProject;
        }

        /// <summary>
        /// Returns the display unit's enum name without its prefix, for example DUT_MILLIMETERS
        /// gives MILLIMETERS. Returns an empty string when no length format options exist.
        /// </summary>
        private string GetLengthUnit(Units units)
        {
            FormatOptions formatOptions = units.GetFormatOptions(UnitType.UT_Length);
            if (formatOptions == null)
            {
                return "";
            }
            return formatOptions.DisplayUnits.ToString().Replace("DUT_", "");
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no levels. Otherwise each elevation is
        /// converted with its level's own display unit, and the result is sorted from lowest to
        /// highest.
        /// </summary>
        private List<ExportLevel> GetLevels(List<Level> levels)
        {
            if (levels == null || levels.Count < 1)
            {
                return null;
            }
            List<ExportLevel> list = new List<ExportLevel>();
            foreach (Level level in levels)
            {
                ExportLevel exportLevel = new ExportLevel();
                exportLevel.LevelName = level.Name;
                Parameter parameter = level.get_Parameter(BuiltInParameter.LEVEL_ELEV);
                exportLevel.Elevation = this.ToDisplayUnit(parameter.DisplayUnitType, parameter.AsDouble());
                list.Add(exportLevel);
            }
            return (from p in list
                    orderby p.Elevation
                    select p).ToList<ExportLevel>();
        }

        /// <summary>
        /// Converts internal feet to the given display unit by a fixed factor, for example 10 ft in
        /// DUT_MILLIMETERS gives 10 × 304.8 = 3048. Decimal-feet and feet-fractional-inch units
        /// keep feet, both inch units multiply by 12, and any unit not listed yields 0.
        /// </summary>
        private double ToDisplayUnit(DisplayUnitType displayUnitType, double feet)
        {
            double result = 0.0;
            switch (displayUnitType)
            {
                case DisplayUnitType.DUT_METERS:
                    result = feet * 0.3048;
                    break;
                case DisplayUnitType.DUT_CENTIMETERS:
                    result = feet * 30.48;
                    break;
                case DisplayUnitType.DUT_MILLIMETERS:
                    result = feet * 304.8;
                    break;
                case DisplayUnitType.DUT_DECIMAL_FEET:
                    result = feet * 1.0;
                    break;
                case DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES:
                    result = feet * 1.0;
                    break;
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    result = feet * 12.0;
                    break;
                case DisplayUnitType.DUT_DECIMAL_INCHES:
                    result = feet * 12.0;
                    break;
                case DisplayUnitType.DUT_METERS_CENTIMETERS:
                    result = feet * 0.3048;
                    break;
            }
            return result;
        }
        bool IExportContext.IsCanceled()
        {
            // Polled by the exporter between nodes, so the callback's cancel flag can stop the
            // walk.
            return _convertCallBack.IsCancel;
        }

        RenderNodeAction IExportContext.OnElementBegin(ElementId elementId)
        {
            // A missing element is skipped before any state changes, so no later step sees a stale
            // id for it.
            _element = _documents.Peek().GetElement(elementId);
            if (_element == null)
            {
                return RenderNodeAction.Skip;
            }
            // _exportedElementIds receives ids only in OnElementEnd, so this check sees elements
            // finished earlier; a repeat id gets the next remapped id instead of its own.
            if (_exportedElementIds.Contains(elementId.IntegerValue))
            {
                _elementId = _nextRemappedId++;
            }
            else
            {
                _elementId = elementId.IntegerValue;
            }
            // _elementNumber counts only elements that proceed past the null check.
            _convertCallBack.SetMessage(string.Format("正在导出构件：当前{0}/(构件ID:{1})", _elementNumber++, _element.Id.IntegerValue));
            return RenderNodeAction.Proceed;
        }

        void IExportContext.OnElementEnd(ElementId elementId)
        {
            if (_element == null)
            {
                return;
            }
            // Instance geometries are already in _geometries from OnInstanceEnd. Element and line
            // buckets are added now, and buckets without positions are dropped before writing.
            _geometries.AddRange(_elementGeometries.Values);
            _geometries.AddRange(_lineGeometries.Values);
            _geometries = (from p in _geometries
                      where p.Positions.Count > 0
                      select p).ToList<ExportGeometry>();
            if (_geometries.Count > 0)
            {
                _jsonFileWriter.WriteGeometrys(_geometries);
            }
            // An element with neither geometry nor shared-family references gets no record, no id
            // registration and no properties.
            if (_geometries.Count < 1 && _symbols.Count < 1)
            {
                return;
            }
            string globalId = _element.UniqueId;
            // A repeat of an exported id keeps its geometry but gets a fresh GUID as global id and
            // raises _sameElementCount, so its global id differs from the first record's.
            if (_exportedElementIds.Contains(elementId.IntegerValue))
            {
                globalId = Guid.NewGuid().ToString();
                _sameElementCount++;
            }
            else
            {
                _exportedElementIds.Add(elementId.IntegerValue);
            }
            ElementItem elementItem = CreateElementItem(_element, globalId);
            _elementItems.Add(elementItem);
            // Properties are written before the element record, and the level fallback below reads
            // them.
            List<ElementProperty> list = GetProperties(_element, elementItem);
            _jsonFileWriter.WriteProperties(list);
            ExportElement exportElement = CreateElement(_element, _symbols, elementItem);
            // When neither the level-id lookup nor ProjectTreeUtil found a level, the properties
            // are searched for the parameter whose name is the literal below. The last non-blank
            // value found is kept, and the first level whose name contains it is used.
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
                // If no value was found, levelName stays empty. String.Contains of an empty string
                // is true, so the first level in _levels is taken whenever the list is not empty.
                var lvl = _levels.Find(n => n.Name.Contains(levelName));
                if (lvl != null)
                {
                    exportElement.LevelName = lvl.Name;
                }

            }
            _jsonFileWriter.WriteElement(exportElement);
            // Per-element collections are cleared only after the record is written, ready for the
            // next element.
            _symbols.Clear();
            _elementGeometries.Clear();
            _lineGeometries.Clear();
            _geometries.Clear();
        }
        RenderNodeAction IExportContext.OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Skip;
        }

        void IExportContext.OnFaceEnd(FaceNode node)
        {
            return;
        }

        /// <summary>
        /// Pushes the instance transform, a fresh geometry dictionary and a true instance flag.
        /// OnInstanceEnd pops all three on both of its paths, so the three stacks stay the same
        /// depth.
        /// </summary>
        RenderNodeAction IExportContext.OnInstanceBegin(InstanceNode node)
        {
            FamilySymbol familySymbol = _documents.Peek().GetElement(node.GetSymbolId()) as FamilySymbol;
            _transformations.PushTransform(node.GetTransform());
            _instanceGeometries.Push(new Dictionary<string, ExportGeometry>());
            _inInstance.Push(true);
            if (familySymbol != null)
            {
                _convertCallBack.SetMessage(string.Format("正在导出构件{0}中名称为{1}的族实例", _element.Name, familySymbol.FamilyName));
            }
            return RenderNodeAction.Proceed;
        }
        /// <summary>
        /// Family symbols are looked up in the current document, the link's inside a link.
        /// </summary>
        void IExportContext.OnInstanceEnd(InstanceNode node)
        {
            // symbolKey becomes the family's global id: the symbol's UniqueId when the symbol
            // resolves, otherwise a GUID.
            FamilySymbol familySymbol = _documents.Peek().GetElement(node.GetSymbolId()) as FamilySymbol;
            string symbolKey = Guid.NewGuid().ToString();
            if (familySymbol != null)
            {
                symbolKey = familySymbol.UniqueId;
            }
            // With sharing on, an earlier instance of the same symbol whose buckets held the same
            // total number of position values counts as identical. This instance then becomes only
            // a reference to that family plus the current transform, and its own buckets are
            // discarded.
            if (Settings.IsSharedFamilyInstance && familySymbol != null)
            {
                int nGeoPointCount = CurrentInstanceGeometries().Values.Sum((ExportGeometry p) => p.Positions.Count);
                // Entries for a symbol are added only after this lookup found none, so at most one
                // entry matches and SingleOrDefault does not throw.
                FamilyInstanceInfo familyInstanceInfo = _familyInstances.Where((FamilyInstanceInfo p) => p.SourceId == familySymbol.UniqueId && p.PointCount == nGeoPointCount).SingleOrDefault<FamilyInstanceInfo>();
                if (familyInstanceInfo != null)
                {
                    // The transform is read before PopTransform, so it still includes this
                    // instance's own transform.
                    _symbols.Add(new ExportSymbolInfo(familyInstanceInfo.Id, _transformations.CurrentTransform.ToExport()));
                    _instanceGeometries.Pop();
                    _inInstance.Pop();
                    _transformations.PopTransform();
                    return;
                }
                // A first shared instance gets a new GUID as family id, while the SourceId
                // recorded below keeps the symbol's UniqueId for later matches.
                symbolKey = Guid.NewGuid().ToString();
            }
            // IsInInstance still sees this instance's own flag because it is popped below. An
            // instance with no buckets adds nothing and writes no family.
            if (this.IsInInstance() && CurrentInstanceGeometries().Count > 0)
            {
                _geometries.AddRange(CurrentInstanceGeometries().Values.ToList<ExportGeometry>());
                if (Settings.IsSharedFamilyInstance)
                {
                    // The family lists the ids of the geometries just moved into _geometries, so
                    // later references resolve to those geometries.
                    _familyInstances.Add(new FamilyInstanceInfo(symbolKey, (familySymbol == null) ? symbolKey : familySymbol.UniqueId, CurrentInstanceGeometries().Values.Sum((ExportGeometry p) => p.Positions.Count)));
                    ExportFamily exportFamily = CreateFamily(_nextFamilyId++, symbolKey, CurrentInstanceGeometries().Values.Select((ExportGeometry p) => p.Id).ToList<int>());
                    _jsonFileWriter.WriteFamily(exportFamily);
                }
            }
            _instanceGeometries.Pop();
            _inInstance.Pop();
            _transformations.PopTransform();
        }

        void IExportContext.OnLight(LightNode node)
        {
            return;
        }

        /// <summary>
        /// Called from OnLinkBegin after the link transform is pushed, so linked grids land in the
        /// same coordinates as main-document ones. Null conversions are skipped, and so are axes
        /// whose end points match an existing axis in either direction.
        /// </summary>
        private void AddLinkAxes()
        {
            var grids = ProjectTreeUtil.FindAllGrids(_documents.Peek());
            foreach (var item in grids)
            {
                if (item == null)
                {
                    continue;
                }
                var axis = ExportAxis.ToExportAxis(item, _transformations.CurrentTransform);
                if(axis==null)
                {
                    continue;
                }
                var filters = _axes.Where(p => (p.Start.IsAlmostEqualTo(axis.Start) && p.End.IsAlmostEqualTo(axis.End))
                || (p.Start.IsAlmostEqualTo(axis.End) && p.End.IsAlmostEqualTo(axis.Start))).ToList();
                if (filters != null && filters.Count > 0)
                {
                    continue;
                }
                _axes.Add(axis);
            }
        }

        RenderNodeAction IExportContext.OnLinkBegin(LinkNode node)
        {
            // Pushes the link's document, transform and levels, the reverse of OnLinkEnd's pops.
            // Linked levels with new names are appended to _levels, so the project record and the
            // level-name fallback in OnElementEnd also see them.
            _documents.Push(node.GetDocument());
            _transformations.PushTransform(node.GetTransform());
            var linkLevels = ProjectTreeUtil.FindAllLevels(_documents.Peek());
            _documentLevels.Push(linkLevels);
            linkLevels.ForEach(m =>
            {
                var existLvl = _levels.Where(p => p.Name == m.Name).SingleOrDefault<Level>();
                if (existLvl == null)
                    _levels.Add(m);
            });
            AddLinkAxes();
            return RenderNodeAction.Proceed;
        }
        void IExportContext.OnLinkEnd(LinkNode node)
        {
            _documentLevels.Pop();
            _documents.Pop();
            _transformations.PopTransform();
        }

        void IExportContext.OnMaterial(MaterialNode node)
        {
            // A node whose material id is valid and resolves in the current document is keyed by
            // the material's UniqueId. Otherwise a synthetic key is built from the node's colour
            // and transparency.
            ElementId id = node.MaterialId;
            Element materialElem = _documents.Peek().GetElement(node.MaterialId);
            if (ElementId.InvalidElementId != id && materialElem != null)
            {
                this.SetMaterial(materialElem.UniqueId, node);
            }
            else
            {
                Autodesk.Revit.DB.Color color = null;
                try
                {
                    // An invalid colour, or one that throws while being read, becomes mid grey
                    // 128,128,128.
                    color = node.Color.IsValid ? new Autodesk.Revit.DB.Color(node.Color.Red, node.Color.Green, node.Color.Blue) : new Autodesk.Revit.DB.Color(128, 128, 128);
                }
                catch (Exception)
                {
                    color = new Autodesk.Revit.DB.Color(128, 128, 128);
                }
                // Transparency is truncated to a whole percentage. For example, red 200, green
                // 100, blue 50 at transparency 0.25 gives MaterialNode_200_100_50_25, so nodes
                // that differ by less than one percent share a style.
                var matId = $"MaterialNode_{color.Red}_{color.Green}_{color.Blue}_{(int)(node.Transparency * 100.0)}";
                var existStyle = _styles.Where(p => p.Name == matId).SingleOrDefault<ExportStyle>();
                if (existStyle == null)
                {
                    var style = new ExportStyle();
                    // Synthetic styles are numbered by list position and store opacity as 1 minus
                    // transparency, so 0.25 becomes 0.75.
                    style.Id = _styles.Count + 1;
                    style.Name = matId;
                    if (node.Color != null)
                        style.Color = color.ToExport();
                    else
                        style.Color = new List<float> { -1, -1, -1 };
                    style.Transparency = 1.0 - node.Transparency;
                    style.Shininess = node.Glossiness;
                    _jsonFileWriter.WriteMaterial(style);
                    _styles.Add(style);

                    // The style is registered before SetMaterial runs. That sends SetMaterial down
                    // its existing-style branch, so it does not look up the synthetic key as a
                    // Material.
                    if (!_materialStyles.ContainsKey(matId))
                        _materialStyles.Add(matId, new List<ExportStyle> { style });
                }
                this.SetMaterial(matId, node);
            }
        }
        void IExportContext.OnPolymesh(PolymeshTopology node)
        {
            // Appends the mesh to the bucket chosen by the last SetMaterial call, so that call
            // must have run for the current key or the lookup throws. Vertices, UVs, facet indices
            // and one averaged normal per vertex all go into that one bucket.
            ExportGeometry exportGeometry = null;
            if (this.IsInInstance())
            {
                exportGeometry = this.CurrentInstanceGeometry();
            }
            else
            {
                exportGeometry = this.CurrentElementGeometry();
            }

            List<List<XYZ>> pointNormals = new List<List<XYZ>>();
            // count is the number of vertices already in the bucket, since Positions holds three
            // values per vertex. Facet indices are shifted by it: with 4 earlier vertices, facet
            // (0,1,2) is written as 4,5,6.
            int count = exportGeometry.Positions.Count / 3;
            foreach (XYZ point in node.GetPoints())
            {
                pointNormals.Add(new List<XYZ>());
                exportGeometry.Positions.AddRange(point.ToExport());
            }
            // UVs are adjusted using the style named by this bucket's MaterialId. When no style
            // has that name, they are written unchanged.
            var exportMaterial = _styles.Where(p => p.Name == exportGeometry.MaterialId).SingleOrDefault();
            foreach (UV uv in node.GetUVs())
            {
                double calcU = uv.U;
                double calcV = uv.V;
                if (exportMaterial != null)
                {
                    // Rotation about the point (OffsetU, OffsetV) is applied only when the angle's
                    // magnitude exceeds 1.0. Every UV is then shifted by the offset and scaled, so
                    // with zero offset and scale 2, (0.25, 0.5) becomes (0.5, 1.0).
                    if (Math.Abs(exportMaterial.RotationAngle) > 1.0)
                    {
                        calcU = Math.Cos(exportMaterial.RotationAngle) * (uv.U - exportMaterial.OffsetU) - Math.Sin(exportMaterial.RotationAngle) * (uv.V - exportMaterial.OffsetV) + exportMaterial.OffsetU;
                        calcV = Math.Sin(exportMaterial.RotationAngle) * (uv.U - exportMaterial.OffsetU) + Math.Cos(exportMaterial.RotationAngle) * (uv.V - exportMaterial.OffsetV) + exportMaterial.OffsetV;
                    }
                    calcU = (calcU - exportMaterial.OffsetU) * exportMaterial.ScaleU;
                    calcV = (calcV - exportMaterial.OffsetV) * exportMaterial.ScaleV;
                }
                exportGeometry.UVs.Add(Math.Round(calcU, ClassExtension.NumberOfDigit));
                exportGeometry.UVs.Add(Math.Round(calcV, ClassExtension.NumberOfDigit));
            }
            // facetIndex advances only in the per-facet case, pairing the n-th facet with the n-th
            // normal. Per-point distribution reads normals by vertex index, and one-per-face
            // always reads normal 0.
            int facetIndex = 0;
            foreach (PolymeshFacet facet in node.GetFacets())
            {
                if (node.DistributionOfNormals == DistributionOfNormals.AtEachPoint)
                {
                    pointNormals[facet.V1].Add(node.GetNormal(facet.V1));
                    pointNormals[facet.V2].Add(node.GetNormal(facet.V2));
                    pointNormals[facet.V3].Add(node.GetNormal(facet.V3));
                }
                if (node.DistributionOfNormals == DistributionOfNormals.OnePerFace)
                {
                    pointNormals[facet.V1].Add(node.GetNormal(0));
                    pointNormals[facet.V2].Add(node.GetNormal(0));
                    pointNormals[facet.V3].Add(node.GetNormal(0));
                }
                if (node.DistributionOfNormals == DistributionOfNormals.OnEachFacet)
                {
                    pointNormals[facet.V1].Add(node.GetNormal(facetIndex));
                    pointNormals[facet.V2].Add(node.GetNormal(facetIndex));
                    pointNormals[facet.V3].Add(node.GetNormal(facetIndex));
                    facetIndex++;
                }
                exportGeometry.Indices.Add((uint)(count + facet.V1));
                exportGeometry.Indices.Add((uint)(count + facet.V2));
                exportGeometry.Indices.Add((uint)(count + facet.V3));
            }
            // Each vertex gets the plain average of the normals collected from its facets, without
            // renormalising, so (0,0,1) and (1,0,0) give (0.5,0,0.5). A vertex used by no facet
            // gets a zero normal.
            XYZ average = XYZ.Zero;
            foreach (List<XYZ> normals in pointNormals)
            {
                // Every branch starts the point's normal afresh, so no point's result carries into
                // the next.
                if (normals.Count > 1)
                {
                    average = XYZ.Zero;
                    foreach (XYZ normal in normals)
                    {
                        average += normal;
                    }
                    average /= normals.Count;
                }
                else if (normals.Count == 1)
                {
                    average = normals[0];
                }
                else
                {
                    average = XYZ.Zero;
                }
                exportGeometry.Normals.AddRange(average.ToExport());
            }
        }

        void IExportContext.OnRPC(RPCNode node)
        {
            return;
        }
        RenderNodeAction IExportContext.OnViewBegin(ViewNode node)
        {
            // In the main document, only the view given to the constructor proceeds. Inside a
            // link, the linked document's active view is used if it is a 3D view; any other view
            // is skipped. The configured level of detail is applied when Settings is set.
            View3D view3D = _documents.Peek() == _document ? this._view3D : (_documents.Peek().ActiveView as View3D);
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

        void IExportContext.OnViewEnd(ElementId elementId)
        {
            // Clears every transform, including the shared-coordinate one pushed in Start.
            _transformations.ClearTransforms();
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
            // Lines without LineProperties are ignored. Each distinct colour, transparency and
            // width gets one style, written once. The segment's two end points are then appended
            // to that style's bucket, inside the current instance or in _lineGeometries. No
            // indices are written, so each consecutive pair of points is one segment.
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
                // A colour that throws while being read becomes black here, whereas a missing
                // colour becomes grey.
                color = new Autodesk.Revit.DB.Color(0, 0, 0);
            }
            // Unlike mesh keys, transparency is not truncated here, and width is kept in
            // thousandths: width 0.5 gives 500.
            string matId = $"Line_MaterialNode_{color.Red}_{color.Green}_{color.Blue}_{segment.LineProperties.Transparency * 100}_{(int)(segment.LineProperties.LineWidth * 1000.0)}";
            if (_styles.Where(p => p.Name == matId).SingleOrDefault<ExportStyle>() == null)
            {
                var style = new ExportStyle();
                style.Id = _styles.Count + 1;
                style.Name = matId;
                style.Color = color.ToExport();
                style.Transparency = 1 - segment.LineProperties.Transparency;
                style.LineWidth = segment.LineProperties.LineWidth;
                _jsonFileWriter.WriteMaterial(style);
                _styles.Add(style);
            }
            // Setting _materialKey lets CurrentInstanceGeometry find the line bucket. The key then
            // stays selected until OnMaterial or another segment changes it.
            _materialKey = matId;
            ExportGeometry exportGeometry = null;
            if (this.IsInInstance())
            {
                if (!this.CurrentInstanceGeometries().ContainsKey(matId))
                {
                    this.CurrentInstanceGeometries().Add(matId, new ExportGeometry());
                    this.CurrentInstanceGeometry().Id = this._nextGeometryId++;
                    this.CurrentInstanceGeometry().Transform = this._transformations.CurrentTransform.ToExport();
                    this.CurrentInstanceGeometry().MaterialId = matId;
                    // Line buckets take the element's own Revit id, not the possibly remapped
                    // _elementId that mesh buckets use.
                    this.CurrentInstanceGeometry().ElementId = this._element.Id.IntegerValue;
                }
            }
            else if (!this._lineGeometries.ContainsKey(matId))
            {
                this._lineGeometries.Add(matId, new ExportGeometry());
                this._lineGeometries[matId].Id = this._nextGeometryId++;
                this._lineGeometries[matId].Transform = this._transformations.CurrentTransform.ToExport();
                this._lineGeometries[matId].MaterialId = matId;
                this._lineGeometries[matId].ElementId = this._element.Id.IntegerValue;
            }
            if (this.IsInInstance())
            {
                exportGeometry = this.CurrentInstanceGeometry();
            }
            else
            {
                exportGeometry = this._lineGeometries[matId];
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

        private void SetTexture(Material material, ExportStyle exportStyle)
        {
            // Only materials with an appearance asset are handled. A rendering asset of size 0 is
            // replaced by the library asset of the same name from _appearanceAssets, if there is
            // one. The asset and style are then passed to the texture tool and the writer's
            // CopyTextures.
            if (ElementId.InvalidElementId != material.AppearanceAssetId)
            {
                Asset renderingAsset = (_documents.Peek().GetElement(material.AppearanceAssetId) as AppearanceAssetElement).GetRenderingAsset();
                if (renderingAsset != null && renderingAsset.Size == 0)
                {
                    AssetSetIterator assetSetIterator = this._appearanceAssets.ForwardIterator();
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
                    this._textureTool.GetAssetImageFilenames(renderingAsset);
                    this._textureTool.FindDiffuseTexturePathFromAsset(exportStyle, renderingAsset);
                    this._jsonFileWriter.CopyTextures(exportStyle);
                }
            }
        }
        private bool IsAlmostEqual(float a, float b)
        {
            // Absolute tolerance of 1e-6, used on colour channels scaled to the range 0 to 1.
            return Math.Abs(a - b) < 1E-06;
        }

        private void SetMaterial(string materialKey, MaterialNode node)
        {
            // Selects the style key for the geometry that follows and ensures a bucket for it
            // exists in the current instance or element dictionary. A key seen for the first time
            // gets a base style that is built, textured, written and registered.
            ExportStyle existMaterial = _styles.Where(p => p.Name == materialKey).SingleOrDefault<ExportStyle>();
            if (existMaterial == null)
            {
                Material material = _documents.Peek().GetElement(materialKey) as Material;
                if (material != null)
                {
                    _convertCallBack.SetMessage(string.Format("正在导出材质{0}", material.Name));
                }
                ExportStyle exportStyle = CreateStyle(material, node);
                if (material != null)
                {
                    this.SetTexture(material, exportStyle);
                }
                _jsonFileWriter.WriteMaterial(exportStyle);
                _styles.Add(exportStyle);
                _materialKey = materialKey;
                if (!_materialStyles.ContainsKey(materialKey))
                    _materialStyles.Add(materialKey, new List<ExportStyle> { exportStyle });
            }
            else
            {
                // A known key is matched against its recorded styles by the node's colour: stored
                // channels are compared with the node's 0..255 channels divided by 255, so red 255
                // matches 1.0. An invalid node colour matches nothing.
                List<ExportStyle> lst = new List<ExportStyle>();
                if (_materialStyles.ContainsKey(materialKey))
                    lst.AddRange(_materialStyles[materialKey]);
                var existTransparentMat = lst.Where(p => node.Color.IsValid && this.IsAlmostEqual(p.Color[0], (float)node.Color.Red / 255f) && this.IsAlmostEqual(p.Color[1], (float)node.Color.Green / 255f) && this.IsAlmostEqual(p.Color[2], (float)node.Color.Blue / 255)).FirstOrDefault();
                if (existTransparentMat == null)
                {
                    // An unmatched valid colour creates a variant style that copies the base
                    // style's settings and Id but has a GUID name. That name becomes _materialKey,
                    // so the geometry goes into a bucket of its own; an invalid colour reuses the
                    // base key.
                    if (node.Color.IsValid)
                    {
                        ExportStyle style = new ExportStyle();
                        style.Color = new Autodesk.Revit.DB.Color(node.Color.Red, node.Color.Green, node.Color.Blue).ToExport();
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
                        _jsonFileWriter.WriteMaterial(style);
                        _materialStyles[materialKey].Add(style);
                        _materialKey = style.Name;
                    }
                    else
                    {
                        _materialKey = materialKey;
                    }
                }
                else
                {
                    _materialKey = existTransparentMat.Name;
                }

            }
            // New buckets get the next geometry id, the current transform and _elementId. Existing
            // buckets are reused, so all meshes of one style within an element or instance share a
            // bucket.
            if (this.IsInInstance())
            {
                if (!CurrentInstanceGeometries().ContainsKey(this._materialKey))
                {
                    CurrentInstanceGeometries().Add(_materialKey, new ExportGeometry());
                    CurrentInstanceGeometry().Id = _nextGeometryId++;
                    CurrentInstanceGeometry().MaterialId = _materialKey;
                    CurrentInstanceGeometry().ElementId = _elementId;
                    CurrentInstanceGeometry().Transform = _transformations.CurrentTransform.ToExport();
                    // A progress message is sent only when the incremented counter is a multiple
                    // of 50.
                    if (_nextGeometryId % 50 == 0)
                    {
                        _convertCallBack.SetMessage(String.Format("正在导出构件{0},构件ID{1}", _element.Name, CurrentInstanceGeometry().Id));
                    }
                }
                return;
            }
            if (!_elementGeometries.ContainsKey(_materialKey))
            {
                _elementGeometries.Add(_materialKey, new ExportGeometry());
                CurrentElementGeometry().Id = _nextGeometryId++;
                CurrentElementGeometry().MaterialId = _materialKey;
                CurrentElementGeometry().ElementId = _elementId;
                CurrentElementGeometry().Transform = _transformations.CurrentTransform.ToExport();
                if (_nextGeometryId % 50 == 0)
                {
                    _convertCallBack.SetMessage(String.Format("正在导出构件{0},构件ID{1}", _element.Name, CurrentElementGeometry().Id));
                }
            }
        }

        private ExportStyle CreateStyle(Material material, MaterialNode node)
        {
            // Material.Transparency is read as a 0 to 100 percentage and stored as opacity, so 30
            // becomes 0.01 × 70 = 0.7. The style is named by the material's UniqueId and numbered
            // by its element id; an invalid node colour becomes grey.
            Color color = node.Color.IsValid ? new Color(node.Color.Red, node.Color.Green, node.Color.Blue) : new Color(128, 128, 128);
            return new ExportStyle
            {
                Id = material.Id.IntegerValue,
                Name = material.UniqueId,
                Color = color.ToExport(),
                Transparency = 0.01 * (100 - material.Transparency),
                Shininess = material.Shininess
            };
        }
        private ExportElement CreateElement(Element element, List<ExportSymbolInfo> symbols, ElementItem elementItem)
        {
            ExportElement exportElement = new ExportElement();
            exportElement.Id = _elementId;
            exportElement.GlobalId = elementItem.GlobalId;
            exportElement.Name = element.Name;
            exportElement.ElemType = this.GetElemType(element);
            exportElement.Symbols = symbols;
            if (element.Category != null)
            {
                exportElement.OriginalType = element.Category.Name;
            }
            // The level is looked up by LevelId among the top document's levels, then through
            // ProjectTreeUtil.GetLevel. If neither finds one, LevelName stays unset for
            // OnElementEnd's fallback.
            Level level = _documentLevels.Peek().Where(p => p.Id == element.LevelId).FirstOrDefault<Level>();
            if (level == null)
            {
                level = ProjectTreeUtil.GetLevel(element);
            }
            if (level != null)
            {
                exportElement.LevelName = level.Name;
            }
            return exportElement;
        }

        private ExportFamily CreateFamily(int id, string globalId, List<int> geoIds)
        {
            return new ExportFamily
            {
                Id = id,
                GlobalId = globalId,
                GeometryIds = geoIds
            };
        }

        private string GetElemType(Element element)
        {
            // Maps the element's category to an IFC name through the category list given to the
            // constructor. Unmapped or category-less elements fall back to IfcMemberType.
            string elemType = IFCExportType.IfcMemberType.ToString();
            if (element != null && element.Category != null)
            {
                CategoryInfo categoryInfo = _categories.Where(p => p.CategoryId == element.Category.Id.IntegerValue).FirstOrDefault<CategoryInfo>();
                if (categoryInfo != null)
                {
                    elemType = categoryInfo.CategoryIFCName;
                }
            }
            return elemType;
        }

        private List<ElementProperty> GetProperties(Element element, ElementItem elementItem)
        {
            // Builds the instance's property record. When type properties are enabled and the
            // element has a valid type, it also builds the type's record and links the two through
            // ElementTypeId.
            List<ElementProperty> list = new List<ElementProperty>();
            ElementProperty elementProperty = this.GetProperty(element, elementItem, false);
            if (elementProperty != null)
            {
                list.Add(elementProperty);
            }
            if (Settings.IsExportTypeProperty)
            {
                ElementId typeId = element.GetTypeId();
                if (ElementId.InvalidElementId != typeId)
                {
                    Element type = _documents.Peek().GetElement(typeId);
                    // The instance record's ElementId is _elementId, so the type record is skipped
                    // only when that id equals the type's id.
                    if (list.Where(p => p.ElementId == type.Id.IntegerValue).FirstOrDefault<ElementProperty>() == null)
                    {
                        var elementProperty2 = this.GetProperty(type, null, true);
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

        private ElementProperty GetProperty(Element element, ElementItem elementItem, bool isElementType = false)
        {
            if (element == null)
            {
                return null;
            }
            ElementProperty viz_ElementProperty = new ElementProperty();
            // Type records carry the type's own id, while instance records carry _elementId, so
            // they match the element record even after remapping. Instance records also get the
            // Revit group first.
            if (isElementType)
            {
                viz_ElementProperty.ElementId = element.Id.IntegerValue;
            }
            else
            {
                viz_ElementProperty.ElementId = this._elementId;
            }
            viz_ElementProperty.IsElementType = isElementType;
            if (!isElementType)
            {
                var pGroup = this.GetRevitGroup(elementItem);
                if (pGroup != null)
                {
                    viz_ElementProperty.ParameterGroups.Add(pGroup);
                }
            }
            foreach (Parameter parameter in element.GetOrderedParameters())
            {
                IXNERIAParameter vizP = new IXNERIAParameter();
                vizP.Name = parameter.Definition.Name;
                vizP.StorageType = parameter.StorageType.ToString();
                vizP.UnitType = parameter.Definition.UnitType.ToString();

                // String parameters keep their raw text; all other storage types use the formatted
                // value string.
                if (parameter.StorageType == StorageType.String)
                {
                    vizP.Value = parameter.AsString();
                }
                else
                {
                    vizP.Value = parameter.AsValueString();
                }
                string groupName=null;
                // Parameters are grouped under their group's label. A name already present in its
                // group keeps its first value, and later duplicates are dropped.
                if(!_groupLabels.TryGetValue(parameter.Definition.ParameterGroup,out groupName))
                {
                    groupName = LabelUtils.GetLabelFor(parameter.Definition.ParameterGroup);
                    _groupLabels.Add(parameter.Definition.ParameterGroup, groupName);
                }
                // An empty label falls back to a fixed default group name.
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
                var viz_P = viz_Group.Parameters.Where(x => x.Name == vizP.Name).FirstOrDefault();
                if (viz_P == null) viz_Group.Parameters.Add(vizP);




            }
            return viz_ElementProperty;
        }

        private void WriteProjectTree()
        {
            // Builds a four-level tree of category, family, family type and element from every
            // element record of the run. Element nodes carry the global id, so repeated elements
            // appear under their GUIDs.
            ExportProjectTree root = new ExportProjectTree();
            root.TypeName = "Project";
            root.Name = _projectName;
            foreach (var categoryGroup in _elementItems.GroupBy(p => p.CategoryName))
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
            _jsonFileWriter.WriteProjectTree(root);
        }

        private void WriteSpace()
        {
            // Works on the main document only and does not use the transform stack. Each MEP space
            // gets a triangle mesh of its boundary solid, the UniqueIds of same-level elements
            // that intersect the solid, and its grouped parameters. Spaces whose geometry fails or
            // is empty are skipped.
            _convertCallBack.SetMessage("获取空间信息");
            var spaceFilter = new Autodesk.Revit.DB.Mechanical.SpaceFilter();
            var collector = new FilteredElementCollector(_document);
            var spaceLst = collector.WherePasses(spaceFilter).ToElements().ToList<Element>();
            _convertCallBack.SetMessage("遍历空间信息");
            foreach (var spaceElem in spaceLst)
            {
                _convertCallBack.SetMessage(string.Format("正在导出名称为{0}的空间", spaceElem.Name));
                // SpaceName keeps only the text before the first space character in the name.
                var lines = spaceElem.Name.Split(' ');
                ExportSpace spaceData = new ExportSpace();
                spaceData.Positions = new List<double>();
                spaceData.Indices = new List<uint>();
                spaceData.SpaceName = lines[0];
                var space = _document.GetElement(spaceElem.UniqueId) as Autodesk.Revit.DB.Mechanical.Space;
                spaceData.SpaceId = space.UniqueId;
                spaceData.LevelName = (_document.GetElement(space.LevelId) as Level).Name;
                SpatialElementGeometryCalculator spatialElementGeometryCalculator = new SpatialElementGeometryCalculator(_document);
                SpatialElementGeometryResults results;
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

                // amount is the next free index. Each distinct vertex, keyed by its exact
                // coordinate text, is stored once and then reused, so two triangles sharing an
                // edge give 4 positions and 6 indices.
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
                _convertCallBack.SetMessage(String.Format("正在导出名称为{0}的空间所属构件", spaceElem.Name));
                // The level filter is applied first, so only elements on the space's level are
                // tested against the solid.
                ElementLevelFilter filter = new ElementLevelFilter(space.LevelId);
                FilteredElementCollector levelFilteredCollector = new FilteredElementCollector(_document);
                levelFilteredCollector.WherePasses(filter);

                ElementIntersectsSolidFilter intersectsFilter = new ElementIntersectsSolidFilter(solid);

                List<Element> intersectingElements = levelFilteredCollector.WherePasses(intersectsFilter).ToElements().ToList();
                foreach (Element e in intersectingElements)
                {
                    spaceData.Elements.Add(e.UniqueId);
                }

                // A space is written only if its mesh has indices. Parameter grouping mirrors
                // GetProperty and shares its label cache.
                if (spaceData.Indices.Count > 0)
                {
                    _convertCallBack.SetMessage(String.Format("正在导出名称为{0}的空间属性", spaceElem.Name));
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
                        if (!_groupLabels.TryGetValue(each.Definition.ParameterGroup, out groupName))
                        {
                            groupName = LabelUtils.GetLabelFor(each.Definition.ParameterGroup);
                            _groupLabels.Add(each.Definition.ParameterGroup, groupName);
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
                    _jsonFileWriter.WriteSapce(spaceData);
                }
            }
        }
        private IXNERIAParameterGroup GetRevitGroup(ElementItem elementItem)
        {
            // Returns null for type records. The group carries the category, family and family
            // type names, which stay "default" when CreateElementItem could not find them.
            if (elementItem == null) return null;

            IXNERIAParameterGroup group = new IXNERIAParameterGroup();
            group.Name = "Revit";
            var name = new IXNERIAParameter();
            name.Name = "族类别";
            name.Value = elementItem.CategoryName;
            group.Parameters.Add(name);

            var familyName = new IXNERIAParameter();
            familyName.Name = "族";
            familyName.Value = elementItem.FamilyName;
            group.Parameters.Add(familyName);

            var familyTypeName = new IXNERIAParameter();
            familyTypeName.Name = "族类型";
            familyTypeName.Value = elementItem.FamilyTypeName;
            group.Parameters.Add(familyTypeName);

            return group;
        }

        private ElementItem CreateElementItem(Element element, string globalId)
        {
            // Family and type names come from the element's ElementType in the current document.
            // An element without a category or a type keeps "default" for the missing part.
            if (element == null) return null;

            ElementItem elementItem = new ElementItem();
            elementItem.Name = element.Name;
            elementItem.GlobalId = globalId;
            elementItem.CategoryName = "default";
            elementItem.FamilyName = "default";
            elementItem.FamilyTypeName = "default";
            if (element.Category != null)
            {
                elementItem.CategoryName = element.Category.Name;
            }
            if (ElementId.InvalidElementId != element.GetTypeId())
            {
                ElementType elementType = _documents.Peek().GetElement(element.GetTypeId()) as ElementType;
                if (elementType != null)
                {
                    elementItem.FamilyName = elementType.FamilyName;
                    elementItem.FamilyTypeName = elementType.Name;
                }
            }
            return elementItem;
        }
        /// <summary>
        /// Filled in Start from the application's appearance assets and read by SetTexture.
        /// </summary>
        private AssetSet _appearanceAssets;
    }
}
