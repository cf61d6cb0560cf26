/*
 * Bundles one convert command with a notification delegate. NotifyConvertMessage passes the
 * command's ProjectID, the state and a message, empty by default, to that delegate.
 */
using System;
using Revit2019.RevitCommand;
using Revit2019.RevitConvert;

namespace Revit2019.RvtConvertServer
{
    /// <summary>
    /// 转换请求
    /// </summary>
    public class RvtConvertRequest
    {
        /// <summary>
        /// 转换命令
        /// </summary>
        public ConvertCommand RvtConvertCommand { set; get; }

        /// <summary>
        /// 通知Revit转换状态
        /// </summary>
        public Action<string, RevitConvertStateEnum, string> NotifyAction { set; get; }


        /// <summary>
        /// 通知Revit状态
        /// </summary>
        /// <param name="revitConvertState"></param>
        /// <param name="msg"></param>
        public void NotifyConvertMessage(RevitConvertStateEnum revitConvertState, string msg = "")
        {
            // Without a delegate the notice is silently dropped; with one, RvtConvertCommand must
            // be set, because its ProjectID is read.
            if (null != NotifyAction)
            {
                NotifyAction(this.RvtConvertCommand.ProjectID, revitConvertState, msg);
            }
        }
    }
}
