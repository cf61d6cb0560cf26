/*
 * Wraps a list of ColorItem, and the empty constructor leaves ColorList null.
 */
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class RoomColor
    {
        public List<ColorItem> ColorList { get; set; }
        public RoomColor() { }
    }
}
