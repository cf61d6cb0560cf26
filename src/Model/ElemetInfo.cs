/*
 * Plain pair of an element's integer id and GUID string.
 */
using System;

namespace Revit2019.Model
{
    public class ElemetInfo
    {
        public int elementId { get; set; }
        public String elementGuid { get; set; }
    }
}
