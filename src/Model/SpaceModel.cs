/*
 * Groups style and geometry lists with a map from each Revit Element to its ExportElement, and
 * nothing is created here.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class SpaceModel
    {
        public List<ExportStyle> ExportStyleList { get; set; }

        public List<ExportGeometry> ExportGeometryList { get; set; }

        public Dictionary<Element, ExportElement> ExportElementList { get; set; }
    }
}
