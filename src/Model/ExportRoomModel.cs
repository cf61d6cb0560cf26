/*
 * Bundles element/export pairs, a room model and style and geometry lists for a room export, and
 * no constructor creates any of them.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Revit2019.Model
{
    public class ExportRoomModel
    {
        public List<Tuple<Element, Model.ExportElement>> ExportElementList { get; set; }

        public RoomModel RoomModel { get; set; }

        public List<ExportStyle> ExportStyleList { get; set; }

        public List<ExportGeometry> ExportGeometryList { get; set; }
    }
}
