/*
 * Members are numbered from 0 in declaration order, RevitConvertBegin 0 through Abort 15, so
 * inserting or reordering members changes every later number.
 */
namespace Revit2019.RevitConvert
{
    /// <summary>
    /// 转换状态，按一次转换经过的顺序排列；CommandError 和 Abort 在最后。
    /// </summary>
    public enum RevitConvertStateEnum
    {
        RevitConvertBegin,
        OpenIngRvtFile,
        OpenedRvtFile,
        CheckIngRvtFile,
        CheckedPassRvtFile,
        Createing3DView,
        Created3DView,
        BeginRevitExport,
        ConvertingToBimzip2,
        ConvertedToBimzip2,
        Compressing,
        Compressed,
        SuccessComplete,
        RevitConvertEnd,
        CommandError,
        Abort
    }
}
