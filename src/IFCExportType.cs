namespace Revit2019
{
    /// <summary>
    /// IFC类型名称；类别映射中找不到的构件按 IfcMemberType 导出。
    /// </summary>
    public enum IFCExportType
    {
        IfcMemberType
    }
}
