/*
 * Converts a Revit grid into a named segment in the same way as ExportAxis, under different
 * property names. The grid's curve endpoints, mapped through the given transform, become
 * StartPoint and EndPoint.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace Revit2019.Model
{
    public class ExportGrid
    {
        /// <summary>
        /// 轴网名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 轴网起点
        /// </summary>
        public ExportXYZ StartPoint { get; set; }
        /// <summary>
        ///轴网终点
        /// </summary>
        public ExportXYZ EndPoint { get; set; }

        public static ExportGrid ToExportGrid(Grid grid, Transform transform)
        {
            if (null == grid)
            {
                return null;
            }
            // Endpoint 0 goes to StartPoint and endpoint 1 to EndPoint, so the curve's own
            // direction is kept.
            return new ExportGrid()
            {
                Name = grid.Name,
                StartPoint = new ExportXYZ(transform.OfPoint(grid.Curve.GetEndPoint(0))),
                EndPoint = new ExportXYZ(transform.OfPoint(grid.Curve.GetEndPoint(1))),
            };
        }
    }
}
