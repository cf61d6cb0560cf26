/*
 * Recursive tree node with an id, a name and a type name; each node starts with an empty, non-null
 * Children list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Revit2019.Model
{
    public class ExportProjectTree
    {
        public string Id { get; set; }
        public string Name { set; get; }

        public string TypeName { set; get; }

        public List<ExportProjectTree> Children { set; get; }

        public ExportProjectTree()
        {
            Children = new List<ExportProjectTree>();
        }
    }
}
