/*
 * Holds an instance id, a source id and a point count, set by the constructor and still publicly
 * settable.
 */
namespace Revit2019.Model
{
    public class FamilyInstanceInfo
    {
        public string Id { get; set; }

        public string SourceId { get; set; }

        public int PointCount { get; set; }

        public FamilyInstanceInfo(string id, string sourceId, int pointCount)
        {
            Id = id;
            SourceId = sourceId;
            PointCount = pointCount;
        }
    }
}
