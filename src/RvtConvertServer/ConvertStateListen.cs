/*
 * Callback adapter handed to the exporter: each SetMessage call is forwarded to the request as a
 * ConvertingToBimzip2 progress notice carrying the message.
 */
using Revit2019.RevitConvert;

namespace Revit2019.RvtConvertServer
{
    public class ConvertStateListen : IConvertCallBack
    {
        private RvtConvertRequest m_rvtConvertRequest;
        public bool IsCancel { set; get; }

        public ConvertStateListen(RvtConvertRequest rvtConvertRequest)
        {
            m_rvtConvertRequest = rvtConvertRequest;
        }


        public void SetMessage(string message)
        {
            m_rvtConvertRequest.NotifyConvertMessage(RevitConvertStateEnum.ConvertingToBimzip2, message);
        }
    }
}
