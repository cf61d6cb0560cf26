/*
 * Pairs a name with a list-of-doubles transform, and the constructor stores the given list
 * reference, not a copy.
 */
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportSymbolInfo
    {
        public string Name { get; set; }

        public List<double> Transform { get; set; }

        public ExportSymbolInfo(string name, List<double> transform)
        {
            Name = name;
            Transform = transform;
        }
    }
}
