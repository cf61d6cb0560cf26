/*
 * Implicitly numbered 0 to 2, so reordering members changes the values commands carry.
 */
namespace Revit2019.RevitConvert
{
    /// <summary>
    /// 转换服务与Revit进程之间的命令类型
    /// </summary>
    public enum RevitConvertCommandTypeEnum
    {
        RegisterCommand,
        ConvertCommand,
        NotifyConvertStateCommand
    }
}
