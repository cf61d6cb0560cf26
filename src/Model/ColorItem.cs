namespace Revit2019.Model
{
    /// <summary>
    /// One room's color, linked to the room by its unique id.
    /// </summary>
    public class ColorItem
    {
        /// <summary>
        /// 房间Guid
        /// </summary>
        public string uniqueid { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public uint color { get; set; }
    }
}
