using Revit2019.RevitConvert;


namespace Revit2019.RevitCommand
{
    /// <summary>
    /// 基础命令
    /// </summary>
    public class BaseCommand
    {
        /// <summary>
        /// 进程ID
        /// </summary>
        public int ProcessID { set; get; }

        /// <summary>
        /// Revit版本类型
        /// </summary>
        public RevitTypeEnum RevitVersionType { set; get; }


        /// <summary>
        /// 命令类型
        /// </summary>
        public RevitConvertCommandTypeEnum CommandType { set; get; }
    }

    /// <summary>
    /// 向服务端注册
    /// </summary>
    public class RegisterCommand : BaseCommand
    {
        /// <summary>
        /// The constructor fixes CommandType, so the serialized JSON carries it. The receiver reads
        /// it from BaseCommand to choose the concrete type.
        /// </summary>
        public RegisterCommand()
        {
            CommandType = RevitConvertCommandTypeEnum.RegisterCommand;
        }
    }

    /// <summary>
    /// 转换命令参数
    /// </summary>
    public class ConvertCommand : BaseCommand
    {
        /// <summary>
        /// CommandType is set here so the service can recognise this message and deserialize it a
        /// second time as ConvertCommand.
        /// </summary>
        public ConvertCommand()
        {
            CommandType = RevitConvertCommandTypeEnum.ConvertCommand;
        }

        /// <summary>
        /// 用来判定用户及转换服务
        /// </summary>
        public string ProjectID { set; get; }

        /// <summary>
        /// Rvt文件全路径
        /// </summary>
        public string RvtFileFullPath { set; get; }

        /// <summary>
        /// 目标文件全路径
        /// </summary>
        public string Bimzip2FileFullPath { set; get; }
    }


    /// <summary>
    /// 通知Revit转换进程转换状态命令
    /// </summary>
    public class NotifyConvertStateCommand : BaseCommand
    {
        /// <summary>
        /// The service ignores incoming messages of this type. They only travel from this process
        /// to the server.
        /// </summary>
        public NotifyConvertStateCommand()
        {
            CommandType = RevitConvertCommandTypeEnum.NotifyConvertStateCommand;
        }

        /// <summary>
        /// 用来判定用户及转换服务
        /// </summary>
        public string ProjectID { set; get; }

        /// <summary>
        /// Revit转换进程状态状态
        /// </summary>
        public RevitConvertStateEnum ConvertState { set; get; }

        /// <summary>
        /// 附加消息
        /// </summary>
        public string Msg { set; get; }

    }

}
