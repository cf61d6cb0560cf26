/*
 * Turns the active project location's shared position into one transform. It rotates about the
 * vertical axis by the position's angle, then shifts by the east-west, north-south and elevation
 * offsets.
 */
using Autodesk.Revit.DB;

namespace Revit2019
{
    public class ProjectLocationUtil
    {
        public static Autodesk.Revit.DB.Transform GetProjectLocationTransform(
            Document doc
            )
        {
            Autodesk.Revit.DB.ProjectPosition projectPosition = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            Autodesk.Revit.DB.Transform clipPlaneOffsetTrans = Autodesk.Revit.DB.Transform.CreateTranslation(new XYZ(
                            projectPosition.EastWest,
                            projectPosition.NorthSouth,
                            projectPosition.Elevation));

            Autodesk.Revit.DB.Transform clipPlaneRoatationPos = Autodesk.Revit.DB.Transform.CreateRotation(
                XYZ.BasisZ, projectPosition.Angle);
            // The rotation is the right-hand operand, so it is applied to a point before the
            // translation.
            return clipPlaneOffsetTrans.Multiply(clipPlaneRoatationPos);
        }

    }
}
