// Stand-in for Revit's API: not Revit. Elements, parameters and the enums the add-in names.
using Autodesk.Revit.DB.Visual;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public int IntegerValue { get; private set; }

        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public static ElementId InvalidElementId { get { return new ElementId(-1); } }

        public static bool operator ==(ElementId a, ElementId b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.IntegerValue == b.IntegerValue);
        }

        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is ElementId other && other.IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
    }

    public enum BuiltInCategory
    {
        OST_HVAC_Zones = -2008107
    }

    public enum CategoryType
    {
        Invalid,
        Model,
        Annotation
    }

    public class Category
    {
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        /// <summary>
        /// Always Model in this stub, whatever the category, while Revit reports the category's own
        /// type, such as Annotation.
        /// </summary>
        public CategoryType CategoryType { get { return CategoryType.Model; } }
        /// <summary>
        /// Always true here, while Revit answers false for categories that cannot take
        /// subcategories.
        /// </summary>
        public bool CanAddSubcategory { get { return true; } }
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        LEVEL_ELEV,
        STAIRS_BASE_LEVEL_PARAM,
        STAIRS_TOP_LEVEL_PARAM,
        STAIRS_BASE_OFFSET,
        STAIRS_TOP_OFFSET,
        WALL_BASE_CONSTRAINT,
        ROOF_BASE_LEVEL_PARAM,
        ROOF_CONSTRAINT_LEVEL_PARAM,
        LEVEL_PARAM,
        FAMILY_LEVEL_PARAM,
        INSTANCE_REFERENCE_LEVEL_PARAM,
        INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM,
        RBS_START_LEVEL_PARAM,
        MODEL_GRAPHICS_STYLE,
        VIEW_DETAIL_LEVEL
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_CONSTRAINTS,
        PG_GEOMETRY,
        PG_IDENTITY_DATA
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Number,
        Length,
        Angle,
        Force,
        Moment
    }

    public enum UnitType
    {
        UT_Undefined,
        UT_Length,
        UT_Area
    }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED,
        DUT_METERS,
        DUT_CENTIMETERS,
        DUT_MILLIMETERS,
        DUT_DECIMAL_FEET,
        DUT_FEET_FRACTIONAL_INCHES,
        DUT_FRACTIONAL_INCHES,
        DUT_DECIMAL_INCHES,
        DUT_METERS_CENTIMETERS
    }

    public enum DisplayUnit
    {
        IMPERIAL,
        METRIC
    }

    public class FormatOptions
    {
        public DisplayUnitType DisplayUnits { get; internal set; }
    }

    public class Units
    {
        private readonly DisplayUnitType _lengthUnit;

        internal Units(DisplayUnitType lengthUnit)
        {
            _lengthUnit = lengthUnit;
        }

        /// <summary>
        /// Only length has a display unit here; other unit types give null.
        /// </summary>
        public FormatOptions GetFormatOptions(UnitType unitType)
        {
            // Revit returns format options for every unit type, but this stub gives null for any
            // type but length, so reading DisplayUnits for area fails with a
            // NullReferenceException.
            return unitType == UnitType.UT_Length ? new FormatOptions { DisplayUnits = _lengthUnit } : null;
        }

        /// <summary>
        /// Feet to the display unit.
        /// </summary>
        internal double FromFeet(double feet)
        {
            switch (_lengthUnit)
            {
                case DisplayUnitType.DUT_MILLIMETERS: return feet * 304.8;
                case DisplayUnitType.DUT_CENTIMETERS: return feet * 30.48;
                case DisplayUnitType.DUT_METERS:
                case DisplayUnitType.DUT_METERS_CENTIMETERS: return feet * 0.3048;
                case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                case DisplayUnitType.DUT_DECIMAL_INCHES: return feet * 12;
                default: return feet;
            }
        }
    }

    public static class LabelUtils
    {
        private static readonly Dictionary<BuiltInParameterGroup, string> Labels = new Dictionary<BuiltInParameterGroup, string>
        {
            { BuiltInParameterGroup.PG_CONSTRAINTS, "限制条件" },
            { BuiltInParameterGroup.PG_GEOMETRY, "尺寸标注" },
            { BuiltInParameterGroup.PG_IDENTITY_DATA, "标识数据" }
        };

        public static string GetLabelFor(BuiltInParameterGroup group)
        {
            string label;
            // Fixed labels in one language for three groups, and an empty string for any other
            // group, while Revit gives a label for every group in the language it is running in.
            return Labels.TryGetValue(group, out label) ? label : "";
        }
    }

    public class Definition
    {
        public string Name { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
        public UnitType UnitType { get; internal set; }
    }

    public class Parameter
    {
        internal Element Owner { get; set; }
        internal BuiltInParameter BuiltIn { get; set; } = BuiltInParameter.INVALID;
        internal object Value { get; set; }
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        public bool HasValue { get { return Value != null; } }

        public string AsString() { return Value as string; }
        public double AsDouble() { return Convert.ToDouble(Value, CultureInfo.InvariantCulture); }
        public int AsInteger() { return Convert.ToInt32(Value, CultureInfo.InvariantCulture); }
        public ElementId AsElementId() { return new ElementId(AsInteger()); }

        public DisplayUnitType DisplayUnitType
        {
            get { return Definition.UnitType == UnitType.UT_Length ? Owner.Document.LengthUnit : DisplayUnitType.DUT_UNDEFINED; }
        }

        /// <summary>
        /// The value as shown: lengths in the document's display unit, ids as the element's name.
        /// </summary>
        public string AsValueString()
        {
            if (!HasValue)
            {
                return null;
            }
            switch (StorageType)
            {
                case StorageType.Double:
                    double value = Definition.UnitType == UnitType.UT_Length ? Owner.Document.GetUnits().FromFeet(AsDouble()) : AsDouble();
                    // Revit formats by the project's format options, with their rounding and unit
                    // symbol, while this stub writes at most three decimals and no symbol: 1 ft
                    // with millimetres as the length unit gives "304.8".
                    return value.ToString("0.###", CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    Element element = Owner.Document.GetElement(AsElementId());
                    return element == null ? "" : element.Name;
                default:
                    return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        public bool Set(int value)
        {
            // Stores any int and reports success, with no check of storage type or read-only
            // state, unlike Revit, which refuses a value the parameter cannot take.
            Value = value;
            return true;
        }
    }

    public class Element
    {
        internal readonly List<Parameter> Parameters = new List<Parameter>();
        internal readonly List<ModelMesh> Meshes = new List<ModelMesh>();
        internal readonly List<LineSegment> Lines = new List<LineSegment>();
        /// <summary>
        /// Set for a family instance: its meshes are in the type's own coordinates.
        /// </summary>
        internal Transform InstanceTransform { get; set; }
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public string Name { get; set; }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Always false in this stub, while Revit gives true for elements owned by one view, such
        /// as detail lines and annotations.
        /// </summary>
        public bool ViewSpecific { get { return false; } }
        internal ExternalFileReference FileReference { get; set; }

        public ElementId GetTypeId() { return TypeId; }

        public IList<Parameter> GetOrderedParameters() { return Parameters.ToList(); }

        public Parameter get_Parameter(BuiltInParameter builtInParameter)
        {
            return Parameters.FirstOrDefault(p => p.BuiltIn == builtInParameter);
        }

        public bool IsExternalFileReference() { return FileReference != null; }

        public ExternalFileReference GetExternalFileReference() { return FileReference; }

        internal Parameter AddParameter(string name, StorageType storageType, object value, BuiltInParameter builtIn = BuiltInParameter.INVALID,
            UnitType unitType = UnitType.UT_Undefined)
        {
            Parameter parameter = new Parameter
            {
                Owner = this,
                BuiltIn = builtIn,
                Value = value,
                StorageType = storageType,
                Definition = new Definition { Name = name, UnitType = unitType, ParameterGroup = BuiltInParameterGroup.INVALID }
            };
            Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Every point of the element's meshes and lines in model coordinates.
        /// </summary>
        internal IEnumerable<XYZ> GetModelPoints()
        {
            Transform transform = InstanceTransform ?? Transform.Identity;
            return Meshes.SelectMany(m => m.Points).Concat(Lines.SelectMany(l => new[] { l.StartPoint, l.EndPoint })).Select(transform.OfPoint);
        }
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; }
    }

    public class FamilySymbol : ElementType
    {
    }

    public class Level : Element
    {
        public double Elevation { get { return get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble(); } }
    }

    public class Grid : Element
    {
        public Curve Curve { get; internal set; }
    }

    public class Material : Element
    {
        internal Color Color { get; set; }
        public int Transparency { get; internal set; }
        public int Shininess { get; internal set; }
        public ElementId AppearanceAssetId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
        internal Asset RenderingAsset { get; set; }

        public Asset GetRenderingAsset() { return RenderingAsset; }
    }

    public class ProjectInfo : Element
    {
        public string Number { get; internal set; }
        public string ClientName { get; internal set; }
        public string Address { get; internal set; }
    }

    public class ProjectPosition
    {
        public double EastWest { get; internal set; }
        public double NorthSouth { get; internal set; }
        public double Elevation { get; internal set; }
        public double Angle { get; internal set; }
    }

    public class ProjectLocation : Element
    {
        /// <summary>
        /// GetProjectPosition ignores its point and returns this one value, while Revit gives the
        /// position at the point asked for.
        /// </summary>
        internal ProjectPosition Position { get; set; }

        /// <summary>
        /// The stand-in holds one position, the one at the internal origin.
        /// </summary>
        public ProjectPosition GetProjectPosition(XYZ point) { return Position; }
    }

    public class SpatialElement : Element
    {
        internal XYZ Min { get; set; }
        internal XYZ Max { get; set; }
    }

    public class SpatialElementGeometryResults
    {
        private readonly Solid _solid;

        internal SpatialElementGeometryResults(Solid solid)
        {
            _solid = solid;
        }

        public Solid GetGeometry() { return _solid; }
    }

    public class SpatialElementGeometryCalculator
    {
        public SpatialElementGeometryCalculator(Document document)
        {
        }

        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            // The document is ignored and the result is the box between the element's Min and Max,
            // while Revit computes the room's or space's bounding solid from its boundaries.
            return new SpatialElementGeometryResults(new Solid(spatialElement.Min, spatialElement.Max));
        }
    }

    public enum ExternalFileReferenceType
    {
        CADLink,
        RevitLink
    }

    public class ExternalFileReference
    {
        public ExternalFileReferenceType ExternalFileReferenceType { get; internal set; }
    }

    /// <summary>
    /// A link instance: a Revit link walks the linked model's elements under its transform.
    /// </summary>
    public class RevitLinkInstance : Element
    {
        internal Document LinkDocument { get; set; }
        internal Transform LinkTransform { get; set; }
    }

    public static class ExternalFileUtils
    {
        public static ICollection<ElementId> GetAllExternalFileReferences(Document document)
        {
            return document.Elements.Where(e => e.IsExternalFileReference()).Select(e => e.Id).ToList();
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
    }

    public class RoomFilter : ElementClassFilter
    {
        public RoomFilter() : base(typeof(Room))
        {
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
    }

    public class SpaceFilter : ElementClassFilter
    {
        public SpaceFilter() : base(typeof(Space))
        {
        }
    }
}
