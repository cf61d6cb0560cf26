using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Revit2019.Model
{
    /// <summary>
    /// Plain copy of a point for export. Equality is checked per axis, so (0,0,0) and
    /// (0.0009,0.0009,0.0009) count as equal although about 0.00156 apart, and the check is not
    /// transitive.
    /// </summary>
    public class ExportXYZ
    {
        /// <summary>
        /// X
        /// </summary>
        public double X
        {
            get;
            set;
        }

        /// <summary>
        /// Y
        /// </summary>
        public double Y
        {
            get;
            set;
        }

        /// <summary>
        /// Z
        /// </summary>
        public double Z
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExportXYZ()
        {
            this.X = 0;
            this.Y = 0;
            this.Z = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public ExportXYZ(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xyz"></param>
        public ExportXYZ(Autodesk.Revit.DB.XYZ xyz)
        {
            // Copies the values, so the result keeps no reference to the Revit point; a null
            // argument throws.
            X = xyz.X;
            Y = xyz.Y;
            Z = xyz.Z;
        }

        /// <summary>
        /// Check if 2 objects are equal
        /// </summary>
        /// <param name="xyz"></param>
        /// <returns></returns>
        public bool IsAlmostEqualTo(ExportXYZ xyz)
        {
            // Tolerance 1/1000 of a foot
            return Math.Abs(X - xyz.X) < 0.001 && Math.Abs(Y - xyz.Y) < 0.001 && Math.Abs(Z - xyz.Z) < 0.001;
        }
    }
}
