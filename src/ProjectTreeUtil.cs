/*
 * Reads level and offset data from Revit elements through built-in parameters, and collects every
 * grid or level in a document. GetLevel and the offset helper use the two typed parameter readers.
 * These return the Parameter only when it exists, has a value and stores the expected type;
 * otherwise they set a default out value. GetLevel tries a fixed list of level parameters in order
 * and resolves the first valid id through the element's document. All members are static and keep
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Revit2019
{
    public class ProjectTreeUtil
    {
        public static Autodesk.Revit.DB.Level GetLevel(Autodesk.Revit.DB.Element element)
        {
            Autodesk.Revit.DB.Level level = null;
            Autodesk.Revit.DB.ElementId id = null;
            // Each reader call resets id to InvalidElementId when the parameter is absent, empty
            // or not an id, so the check below moves on to the next parameter. The first valid id
            // wins, so the stairs base level takes priority over the wall base constraint, and so
            // on down to RBS_START_LEVEL_PARAM.
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                // If the id resolves to something other than a Level, the cast yields null, and
                // that null is returned without trying the later parameters.
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.WALL_BASE_CONSTRAINT, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.ROOF_BASE_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.ROOF_CONSTRAINT_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.FAMILY_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            ProjectTreeUtil.GetElementIdValueFromElement(element, BuiltInParameter.RBS_START_LEVEL_PARAM, out id);
            if (id != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                return element.Document.GetElement(id) as Autodesk.Revit.DB.Level;
            }
            // Still null here, because none of the nine parameters held a valid id.
            return level;
        }

        /// <summary>
        /// Gives the height from the bottom (base level elevation plus base offset) to the top (top
        /// level elevation plus top offset), using stair parameters only. For example, base level
        /// 10, base offset 1, top level 20 and top offset 0.5 give 20.5 - 11 = 9.5.
        /// </summary>
        private static double GetTopLevelOffset(Autodesk.Revit.DB.Element element, double lowerLelvelOffset)
        {
            Autodesk.Revit.DB.ElementId elementId;
            // A null return means the element has no usable base-level id parameter, so no height
            // can be derived.
            if (GetElementIdValueFromElement(element, Autodesk.Revit.DB.BuiltInParameter.STAIRS_BASE_LEVEL_PARAM, out elementId) == null)
            {
                return 0;
            }

            // Check if the element base Level Constraint is valid
            Autodesk.Revit.DB.Level levelLower = (element.Document.GetElement(elementId) as Autodesk.Revit.DB.Level);
            // Also reached when the id does not resolve to a Level in the document.
            if (levelLower == null)
            {
                return 0;
            }

            double zMinEle = levelLower.Elevation;
            Autodesk.Revit.DB.Level levelTop = null;

            Autodesk.Revit.DB.ElementId tempElementId;
            if (GetElementIdValueFromElement(element, Autodesk.Revit.DB.BuiltInParameter.STAIRS_TOP_LEVEL_PARAM, out tempElementId) != null && tempElementId != Autodesk.Revit.DB.ElementId.InvalidElementId)
            {
                levelTop = element.Document.GetElement(tempElementId) as Autodesk.Revit.DB.Level;
            }

            double wallLowerOffset = 0.0;
            double doubleValue;
            // The reader leaves 0.0 when an offset parameter is missing, so a missing offset
            // counts as zero. doubleValue is then reused for the top offset.
            GetDoubleValueFromElement(element, Autodesk.Revit.DB.BuiltInParameter.STAIRS_BASE_OFFSET, out doubleValue);
            wallLowerOffset = doubleValue;
            GetDoubleValueFromElement(element, Autodesk.Revit.DB.BuiltInParameter.STAIRS_TOP_OFFSET, out doubleValue);

            double zMinGap = zMinEle + wallLowerOffset;

            // Without a top level this reduces to lowerLelvelOffset. For example, a zMinGap of 11
            // and a lowerLelvelOffset of 3 give (11 + 3) - 11 = 3.
            return ((levelTop != null) ? (levelTop.Elevation + doubleValue) : (zMinGap + lowerLelvelOffset)) - zMinGap;
        }


        /// <summary>
        /// Throws on a null element or on BuiltInParameter.INVALID. Otherwise it returns the
        /// parameter only when it exists, has a value and stores an ElementId; else it returns null
        /// with propertyValue left as InvalidElementId, so callers may test either result.
        /// </summary>
        public static Autodesk.Revit.DB.Parameter GetElementIdValueFromElement(
           Autodesk.Revit.DB.Element element,
           Autodesk.Revit.DB.BuiltInParameter builtInParameter,
           out Autodesk.Revit.DB.ElementId propertyValue)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            if (builtInParameter == Autodesk.Revit.DB.BuiltInParameter.INVALID)
            {
                throw new System.ArgumentException("BuiltInParameter is INVALID", "builtInParameter");
            }

            propertyValue = Autodesk.Revit.DB.ElementId.InvalidElementId;
            Autodesk.Revit.DB.Parameter parameter = element.get_Parameter(builtInParameter);
            if (parameter != null && parameter.HasValue && parameter.StorageType == Autodesk.Revit.DB.StorageType.ElementId)
            {
                propertyValue = parameter.AsElementId();
                return parameter;
            }
            return null;
        }


        /// <summary>
        /// Picks one of two fixed values based only on whether the document's display unit system
        /// is metric.
        /// </summary>
        private static double SearchHeightRoomLimit(Autodesk.Revit.DB.Document document)
        {
            if (document.DisplayUnitSystem != DisplayUnit.METRIC)
            {
                return 11.482939632545932;
            }
            return 12.0;
        }

        public static List<Grid> FindAllGrids(Autodesk.Revit.DB.Document document)
        {
            
            // The class filter passes only Grid elements, which is why the Cast below succeeds. A
            // document with no grids yields an empty list.
            Autodesk.Revit.DB.ElementClassFilter elementClassFilter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Grid));

            return new Autodesk.Revit.DB.FilteredElementCollector(document)
                .WherePasses(elementClassFilter)
                .Cast<Autodesk.Revit.DB.Grid>() // IEnumerable<Grid>
                .ToList(); // List<Grid>
        }

        public static List<Level> FindAllLevels(Autodesk.Revit.DB.Document document)
        {
            // Same pattern as FindAllGrids, filtered to Level, with a new list built on every
            // call.
            Autodesk.Revit.DB.ElementClassFilter filter = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.Level));

            return new Autodesk.Revit.DB.FilteredElementCollector(document)
                .WherePasses(filter)
                .Cast<Autodesk.Revit.DB.Level>() // IEnumerable<Level>
                .ToList(); // List<Level>
        }


        /// <summary>
        /// Mirrors GetElementIdValueFromElement for double-stored parameters. The value comes from
        /// AsDouble, in Revit internal units, and is 0.0 whenever null is returned.
        /// </summary>
        public static Autodesk.Revit.DB.Parameter GetDoubleValueFromElement(
           Autodesk.Revit.DB.Element element,
           Autodesk.Revit.DB.BuiltInParameter builtInParameter,
           out double propertyValue)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }
            if (builtInParameter == Autodesk.Revit.DB.BuiltInParameter.INVALID)
            {
                throw new System.ArgumentException("BuiltInParameter is INVALID", "builtInParameter");
            }
            propertyValue = 0.0;
            Autodesk.Revit.DB.Parameter parameter = element.get_Parameter(builtInParameter);
            if (parameter != null && parameter.HasValue && parameter.StorageType == Autodesk.Revit.DB.StorageType.Double)
            {
                propertyValue = parameter.AsDouble();
                return parameter;
            }
            return null;
        }
    }
}
