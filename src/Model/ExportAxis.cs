/*
 * Converts a Revit grid into a named segment whose two endpoints are the ends of the grid's curve,
 * mapped through a given transform.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace Revit2019.Model
{
    public class ExportAxis
    {
        public string Name { get; set; }//名称
        public ExportXYZ Start { get; set; }//起点
        public ExportXYZ End { get; set; }//终点

        public static ExportAxis ToExportAxis(Grid grid, Transform transform)
        {
            // A null grid yields null, while transform is dereferenced and so must be non-null.
            if (null == grid)
            {
                return null;
            }
            return new ExportAxis()
            {
                Name = grid.Name,
                Start = new ExportXYZ(transform.OfPoint(grid.Curve.GetEndPoint(0))),
                End = new ExportXYZ(transform.OfPoint(grid.Curve.GetEndPoint(1))),
            };
        }
    }
}
