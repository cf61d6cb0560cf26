namespace Revit2019.RevitConvert
{
    /// <summary>
    /// 导出进度回调：导出过程通过它报告进度文字，并询问用户是否已取消。
    /// </summary>
    public interface IConvertCallBack
    {
        /// <summary>
        /// 是否已取消导出
        /// </summary>
        bool IsCancel { set; get; }

        /// <summary>
        /// 报告进度信息
        /// </summary>
        void SetMessage(string message);
    }
}
