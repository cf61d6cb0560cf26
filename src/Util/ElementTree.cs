/*
 * Pairs an element's global id with its level's name, integer id, global id and elevation; all
 * five are set by the constructor and stay publicly settable.
 */
using Autodesk.Revit.DB;

namespace Revit2019.Util
{
    public class ElementTree
    {
        public string GlobalId { get; set; }
        /// <summary>
        /// 标高名称
        /// </summary>
        public string LevelName { get; set; }

        /// <summary>
        /// 标高Id
        /// </summary>
        public int LevelId { get; set; }
        public string LevelGuid { get; set; }
        public double Elevation { get; set; }
        public ElementTree(string globalId, string levelName, int levelId, string levelGuid, double elevation)
        {
            GlobalId = globalId;
            LevelName = levelName;
            LevelId = levelId;
            LevelGuid = levelGuid;
            Elevation = elevation;
        }
    }
}
