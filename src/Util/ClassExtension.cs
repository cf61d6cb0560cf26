/*
 * Holds the export's unit scale and rounding precision, plus extension methods that turn Revit
 * transforms, points, UV pairs and colours into flat numeric lists. ScaleFactor is a public static
 * field that the exporter reads when it builds settings.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using System;
using System.Collections.Generic;

namespace Revit2019.Util
{
    public static class ClassExtension
    {
        /// <summary>
        /// 比例-默认1英尺=304.8；
        /// 如果获取不到，可以设置为1英尺=1000；
        /// </summary>
        public static double ScaleFactor = 304.8;
        /// <summary>
        /// 导出结果保留的小数位数
        /// </summary>
        public static int NumberOfDigit = 6;
        /// <summary>
        /// True for parameter types from Number through Angle, from Force through Moment, or with
        /// an underlying value above 100, compared by the enum's integer values.
        /// </summary>
        public static bool HasDisplayUnitType(this Parameter parameter)
        {
            ParameterType parameterType = parameter.Definition.ParameterType;
            return (parameterType >= ParameterType.Number && parameterType <= ParameterType.Angle)
                || (parameterType >= ParameterType.Force && parameterType <= ParameterType.Moment)
                || (int)parameterType > 100;
        }

        /// <summary>
        /// A null transform is treated as identity. The result has 16 values: each basis vector
        /// followed by 0, then the origin followed by 1, the columns of a 4x4 matrix in turn.
        /// Identity gives 1,0,0,0, 0,1,0,0, 0,0,1,0, 0,0,0,1.
        /// </summary>
        public static List<double> ToExport(this Transform transform)
        {
            List<double> vector = new List<double>();
            if (transform == null)
                transform = Transform.Identity;
            var vectorX = transform.BasisX;
            var vectorY = transform.BasisY;
            var vectorZ = transform.BasisZ;
            var vectorP = transform.Origin;

            vector.Add(Math.Round(vectorX.X, NumberOfDigit)); vector.Add(Math.Round(vectorX.Y, NumberOfDigit)); vector.Add(Math.Round(vectorX.Z, NumberOfDigit)); vector.Add(0.0);
            vector.Add(Math.Round(vectorY.X, NumberOfDigit)); vector.Add(Math.Round(vectorY.Y, NumberOfDigit)); vector.Add(Math.Round(vectorY.Z, NumberOfDigit)); vector.Add(0.0);
            vector.Add(Math.Round(vectorZ.X, NumberOfDigit)); vector.Add(Math.Round(vectorZ.Y, NumberOfDigit)); vector.Add(Math.Round(vectorZ.Z, NumberOfDigit)); vector.Add(0.0);
            vector.Add(Math.Round(vectorP.X, NumberOfDigit)); vector.Add(Math.Round(vectorP.Y, NumberOfDigit)); vector.Add(Math.Round(vectorP.Z, NumberOfDigit)); vector.Add(1.0);

            return vector;
        }

        /// <summary>
        /// Coordinates are rounded to NumberOfDigit places, so 1.23456789 becomes 1.234568; no
        /// scaling is applied here.
        /// </summary>
        public static List<double> ToExport(this XYZ point)
        {
            return new List<double>() { Math.Round(point.X, NumberOfDigit), Math.Round(point.Y, NumberOfDigit), Math.Round(point.Z, NumberOfDigit) };
        }

        public static List<double> ToExport(this UV uv)
        {
            return new List<double>() { Math.Round(uv.U, NumberOfDigit), Math.Round(uv.V, NumberOfDigit) };
        }

        /// <summary>
        /// Channels are mapped from 0-255 to 0-1, so red 128 becomes about 0.502.
        /// </summary>
        public static List<float> ToExport(this Color color)
        {
            return new List<float>() { (float)color.Red / 255, (float)color.Green / 255, (float)color.Blue / 255 };
        }

    }
}
