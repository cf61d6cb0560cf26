// Stand-in for Revit's API: not Revit. A Document is read from a model file, JSON in this
// stand-in's own small format (all lengths in feet, angles in radians, ids unique in the file):
// {
//   "Title": "...", "LengthUnit": "DUT_MILLIMETERS",
//   "ProjectInformation": { "Name", "Number", "ClientName", "Address" },
//   "ProjectPosition": { "EastWest", "NorthSouth", "Elevation", "Angle" },
//   "Levels": [ { "Id", "Name", "Elevation" } ],
//   "Grids": [ { "Id", "Name", "Start": [x, y, z], "End": [x, y, z] } ],
//   "Materials": [ { "Id", "Name", "Color": [r, g, b], "Transparency": 0-100, "Shininess",
//                    "Texture": { "Bitmap": "file (absolute, or beside the model)", "ScaleX",
//                                 "ScaleY", "OffsetX", "OffsetY", "Angle" (degrees) } } ],
//   "Types": [ { "Id", "Category": { "Id", "Name" }, "FamilyName", "Name", "Symbol": true
//                (a family symbol), "Parameters": [ P ] } ],
//   "Elements": [ { "Id", "UniqueId", "Category", "Name", "Type", "Level", "Parameters": [ P ],
//                   "Transform": T (a family instance; its meshes are in the type's coordinates),
//                   "Meshes": [ { "Material" (absent: none), "Points": [[x, y, z]],
//                                 "Facets": [[v1, v2, v3]], "Normals": [[x, y, z]] (one: per face,
//                                 one a point: at each point, else one a facet), "UVs": [[u, v]] } ],
//                   "Lines": [ { "Start", "End", "Color": [r, g, b] (absent: none), "Width" } ] } ],
//   "Rooms" and "Spaces": [ { "Id", "Name", "Level", "Min": [x, y, z], "Max": [x, y, z],
//                             "Parameters": [ P ] } ],
//   "Links": [ { "Id", "Name", "Kind": "RevitLink" | "CADLink", "Path" (a model file, beside this
//                one), "Transform": T } ],
//   "Views": [ { "Id", "Name", "Type": "ThreeD" | "FloorPlan" | ... } ], "ActiveView": id
// }
// P: { "Name", "Value", "Group": "PG_...", "Unit": "UT_Length", "Storage": "ElementId", "BuiltIn" }
//    (Storage otherwise follows the value: text String, a number with a unit or a fraction
//    Double, else Integer.)  T: { "Origin": [x, y, z], "Angle" (about Z) }
using Autodesk.Revit.DB.Visual;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal readonly List<Element> Elements = new List<Element>();
        private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();
        internal DisplayUnitType LengthUnit { get; private set; } = DisplayUnitType.DUT_MILLIMETERS;

        public Autodesk.Revit.ApplicationServices.Application Application { get; private set; }
        public string PathName { get; private set; }
        public string Title { get; private set; }
        public bool IsFamilyDocument { get { return false; } }
        public bool IsClosed { get; private set; }
        public View ActiveView { get; internal set; }
        public ProjectInfo ProjectInformation { get; private set; }
        public ProjectLocation ActiveProjectLocation { get; private set; }
        public DisplayUnit DisplayUnitSystem
        {
            get { return LengthUnit == DisplayUnitType.DUT_DECIMAL_FEET || LengthUnit.ToString().Contains("INCHES") ? DisplayUnit.IMPERIAL : DisplayUnit.METRIC; }
        }

        public Element GetElement(ElementId id)
        {
            Element element;
            return id != null && _byId.TryGetValue(id.IntegerValue, out element) ? element : null;
        }

        public Element GetElement(string uniqueId)
        {
            return Elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        public Units GetUnits() { return new Units(LengthUnit); }

        public bool Close(bool saveModified)
        {
            IsClosed = true;
            return true;
        }

        internal int NextId() { return _byId.Keys.DefaultIfEmpty(0).Max() + 1; }

        internal T AddElement<T>(T element, int id, string name = null) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(id);
            element.UniqueId = string.Format("{0}-{1:x8}", Title, id);
            element.Name = name ?? element.Name;
            Elements.Add(element);
            _byId[id] = element;
            return element;
        }

        internal static Document Open(Autodesk.Revit.ApplicationServices.Application application, string path)
        {
            string fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
            {
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("找不到模型文件: " + fullPath);
            }
            JObject model = JObject.Parse(File.ReadAllText(fullPath));
            Document doc = new Document { Application = application, PathName = fullPath };
            doc.Title = (string)model["Title"] ?? Path.GetFileNameWithoutExtension(fullPath);
            doc.LengthUnit = ParseEnum(model["LengthUnit"], DisplayUnitType.DUT_MILLIMETERS);

            JObject info = model["ProjectInformation"] as JObject ?? new JObject();
            doc.ProjectInformation = doc.AddElement(new ProjectInfo
            {
                Number = (string)info["Number"],
                ClientName = (string)info["ClientName"],
                Address = (string)info["Address"]
            }, -2, (string)info["Name"]);
            JObject position = model["ProjectPosition"] as JObject ?? new JObject();
            doc.ActiveProjectLocation = doc.AddElement(new ProjectLocation
            {
                Position = new ProjectPosition
                {
                    EastWest = (double?)position["EastWest"] ?? 0,
                    NorthSouth = (double?)position["NorthSouth"] ?? 0,
                    Elevation = (double?)position["Elevation"] ?? 0,
                    Angle = (double?)position["Angle"] ?? 0
                }
            }, -3, "内部");

            foreach (JObject item in Items(model, "Levels"))
            {
                Level level = doc.AddElement(new Level(), (int)item["Id"], (string)item["Name"]);
                level.AddParameter("立面", StorageType.Double, (double)item["Elevation"], BuiltInParameter.LEVEL_ELEV, UnitType.UT_Length);
            }
            foreach (JObject item in Items(model, "Grids"))
            {
                doc.AddElement(new Grid { Curve = new Curve(ToXYZ(item["Start"]), ToXYZ(item["End"])) }, (int)item["Id"], (string)item["Name"]);
            }
            foreach (JObject item in Items(model, "Materials"))
            {
                JArray color = (JArray)item["Color"] ?? new JArray(128, 128, 128);
                Material material = doc.AddElement(new Material
                {
                    Color = new Color((byte)color[0], (byte)color[1], (byte)color[2]),
                    Transparency = (int?)item["Transparency"] ?? 0,
                    Shininess = (int?)item["Shininess"] ?? 0
                }, (int)item["Id"], (string)item["Name"]);
                if (item["Texture"] is JObject texture)
                {
                    material.AppearanceAssetId = doc.AddElement(new AppearanceAssetElement { RenderingAsset = Asset.CreateGeneric(material.Name, texture) },
                        1000000 + material.Id.IntegerValue, material.Name).Id;
                }
            }
            foreach (JObject item in Items(model, "Types"))
            {
                ElementType type = (bool?)item["Symbol"] == true ? new FamilySymbol() : new ElementType();
                type.FamilyName = (string)item["FamilyName"];
                doc.AddDetails(doc.AddElement(type, (int)item["Id"], (string)item["Name"]), item);
            }
            doc.AddElement(new ViewFamilyType { ViewFamily = ViewFamily.ThreeDimensional, FamilyName = "三维视图" }, 1900000, "三维视图");
            foreach (JObject item in Items(model, "Views"))
            {
                ViewType viewType = ParseEnum(item["Type"], ViewType.ThreeD);
                doc.AddElement(viewType == ViewType.ThreeD ? new View3D() : new View(), (int)item["Id"], (string)item["Name"]).ViewType = viewType;
            }
            doc.ActiveView = doc.GetElement(new ElementId((int?)model["ActiveView"] ?? -1)) as View;

            foreach (JObject item in Items(model, "Elements"))
            {
                Element element = doc.AddDetails(doc.AddElement(new Element(), (int)item["Id"], (string)item["Name"]), item);
                element.UniqueId = (string)item["UniqueId"] ?? element.UniqueId;
                element.InstanceTransform = item["Transform"] == null ? null : ToTransform(item["Transform"]);
                foreach (JObject mesh in Items(item, "Meshes"))
                {
                    element.Meshes.Add(new ModelMesh(doc, mesh));
                }
                foreach (JObject line in Items(item, "Lines"))
                {
                    JArray color = (JArray)line["Color"];
                    element.Lines.Add(new LineSegment(ToXYZ(line["Start"]), ToXYZ(line["End"]), new LineProperties
                    {
                        Color = color == null ? null : new Color((byte)color[0], (byte)color[1], (byte)color[2]),
                        LineWidth = (double?)line["Width"] ?? 1
                    }));
                }
            }
            foreach (JObject item in Items(model, "Rooms"))
            {
                doc.AddSpatial(new Architecture.Room(), item);
            }
            foreach (JObject item in Items(model, "Spaces"))
            {
                doc.AddSpatial(new Mechanical.Space(), item);
            }
            foreach (JObject item in Items(model, "Links"))
            {
                RevitLinkInstance link = doc.AddElement(new RevitLinkInstance(), (int)item["Id"], (string)item["Name"]);
                link.FileReference = new ExternalFileReference { ExternalFileReferenceType = ParseEnum(item["Kind"], ExternalFileReferenceType.RevitLink) };
                if (link.FileReference.ExternalFileReferenceType == ExternalFileReferenceType.RevitLink)
                {
                    link.LinkDocument = Open(application, Path.Combine(Path.GetDirectoryName(fullPath), (string)item["Path"]));
                    link.LinkTransform = ToTransform(item["Transform"]);
                }
            }
            return doc;
        }

        private void AddSpatial(SpatialElement spatial, JObject item)
        {
            spatial.Min = ToXYZ(item["Min"]);
            spatial.Max = ToXYZ(item["Max"]);
            AddDetails(AddElement(spatial, (int)item["Id"], (string)item["Name"]), item);
        }

        /// <summary>
        /// Category, type, level and parameters, shared by types, elements, rooms and spaces.
        /// </summary>
        private Element AddDetails(Element element, JObject item)
        {
            if (item["Category"] is JObject category)
            {
                element.Category = new Category { Id = new ElementId((int)category["Id"]), Name = (string)category["Name"] };
            }
            element.TypeId = new ElementId((int?)item["Type"] ?? -1);
            element.LevelId = new ElementId((int?)item["Level"] ?? -1);
            foreach (JObject p in Items(item, "Parameters"))
            {
                JToken value = p["Value"];
                UnitType unitType = ParseEnum(p["Unit"], UnitType.UT_Undefined);
                StorageType storageType = p["Storage"] != null ? ParseEnum(p["Storage"], StorageType.None)
                    : value.Type == JTokenType.String ? StorageType.String
                    : unitType != UnitType.UT_Undefined || value.Type == JTokenType.Float ? StorageType.Double : StorageType.Integer;
                Parameter parameter = element.AddParameter((string)p["Name"], storageType, ((JValue)value).Value, ParseEnum(p["BuiltIn"], BuiltInParameter.INVALID), unitType);
                parameter.Definition.ParameterGroup = ParseEnum(p["Group"], BuiltInParameterGroup.INVALID);
                parameter.Definition.ParameterType = storageType == StorageType.String ? ParameterType.Text
                    : unitType == UnitType.UT_Length ? ParameterType.Length : storageType == StorageType.Double ? ParameterType.Number : ParameterType.Integer;
            }
            return element;
        }

        private static IEnumerable<JObject> Items(JObject owner, string name)
        {
            return (owner[name] as JArray ?? new JArray()).Cast<JObject>();
        }

        private static T ParseEnum<T>(JToken token, T defaultValue) where T : struct
        {
            return token == null ? defaultValue : (T)Enum.Parse(typeof(T), (string)token);
        }

        internal static XYZ ToXYZ(JToken token)
        {
            return new XYZ((double)token[0], (double)token[1], (double)token[2]);
        }

        private static Transform ToTransform(JToken token)
        {
            Transform transform = Transform.CreateRotation(XYZ.BasisZ, (double?)token["Angle"] ?? 0);
            transform.Origin = token["Origin"] == null ? XYZ.Zero : ToXYZ(token["Origin"]);
            return transform;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.DB.Visual;

    public class Application
    {
        internal Document ActiveDocument { get; set; }

        public string VersionName { get { return "Autodesk Revit 2019"; } }

        public Document OpenDocumentFile(string modelPathName)
        {
            return Document.Open(this, modelPathName);
        }

        /// <summary>
        /// The stand-in has no asset library: the set is empty.
        /// </summary>
        public AssetSet get_Assets(AssetType assetType)
        {
            return new AssetSet();
        }
    }

    public class ControlledApplication
    {
        internal Application Application { get; set; }

        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        /// <summary>
        /// Raised by the stand-in host once the add-ins are loaded, as Revit does; the sender is the
        /// Application.
        /// </summary>
        public void RaiseApplicationInitialized()
        {
            ApplicationInitialized?.Invoke(Application, new ApplicationInitializedEventArgs());
        }
    }
}

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class FileNotFoundException : System.IO.FileNotFoundException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
