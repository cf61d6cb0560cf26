using System.Collections.Generic;

namespace Revit2019.Model
{
    /// <summary>
    /// Values are stored as integers, so existing numbers must not be changed.
    /// </summary>
    public enum ExportFileType
    {
        /// <summary>
        /// 平面图
        /// </summary>
        FloorPlan = 0,
        /// <summary>
        /// 剖面图
        /// </summary>
        SectionPlan = 1,
        /// <summary>
        /// Takes the value 2 implicitly, so inserting a member above it would renumber it.
        /// </summary>
        Room
    }
    /// <summary>
    /// 层级(标高), 第一级
    /// </summary>
    public class RvtLevel
    {
        /// <summary>
        /// 标高 Height
        /// </summary>
        public double Height { get; set; }
        /// <summary>
        /// 名称 Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// level编码
        /// </summary>
        public int LevelElementId { get; set; }
        /// <summary>
        /// 该标高下的房间信息
        /// </summary>
        public List<RvtRoom> RoomList { get; set; }
    }
    /// <summary>
    /// 房间, 第二级
    /// </summary>
    public class RvtRoom
    {
        /// <summary>
        /// 编码
        /// </summary>
        public int ElementId { get; set; }

        /// <summary>
        /// 唯一码
        /// </summary>
        public string UniqueID { get; set; }
        /// <summary>
        /// 房间名称
        /// </summary>
        public string RoomName { get; set; }
        /// <summary>
        /// 房间中心点
        /// </summary>
        public RoomPoint RoomPointXYZ { get; set; }
        /// <summary>
        /// 房间颜色
        /// </summary>
        public List<float> RoomColor { get; set; }
        /// <summary>
        /// 房间轮廓顶点
        /// </summary>
        public List<List<double>> PositionsList { get; set; }
        /// <summary>
        /// Flat list of doubles; this type fixes neither its length nor its element order.
        /// </summary>
        public List<double> Transform { get; set; }
        /// <summary>
        /// 构件属性
        /// </summary>
        public ElementProperty ElementProperty { get; set; }
    }
    /// <summary>
    /// 房间标识点
    /// </summary>
    public class RoomPoint
    {
        /// <summary>
        /// X
        /// </summary>
        public double X { get; set; }
        /// <summary>
        /// Y
        /// </summary>
        public double Y { get; set; }
        /// <summary>
        /// Z
        /// </summary>
        public double Z { get; set; }
    }
    /// <summary>
    /// 房间信息
    /// </summary>
    public class RoomModel
    {
        /// <summary>
        /// level信息
        /// </summary>
        public List<RvtLevel> LevelList { get; set; }
    }
}
