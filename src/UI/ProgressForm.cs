using System;
using System.Drawing;
using System.Windows.Forms;
using Revit2019.RevitConvert;

namespace Revit2019.UI
{
    /// <summary>
    /// Progress dialog shown modally on a worker thread while the export runs on the main thread;
    /// SetMessage and ExportFinish may be called from either thread.
    /// </summary>
    public class ProgressForm : Form, IConvertCallBack
    {
        private readonly LabelText _messageLabel;
        private readonly Button _cancelButton;
        /// <summary>
        /// Set by ExportFinish; if the dialog is not on screen yet, OnShown closes it.
        /// </summary>
        private volatile bool _isFinished;

        /// <summary>
        /// 是否已取消导出, set by the 取消 button
        /// </summary>
        public bool IsCancel { set; get; }

        public ProgressForm()
        {
            Text = "导出进度";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 115);

            // LabelText grows its own height to fit wrapped lines, so it keeps room above the
            // button for about three lines.
            _messageLabel = new LabelText { Text = "准备导出...", Location = new Point(12, 12), Size = new Size(376, 20), AutoSize = false };
            Controls.Add(_messageLabel);
            _cancelButton = new Button { Text = "取消", Location = new Point(313, 80), Size = new Size(75, 25) };
            _cancelButton.Click += CancelButton_Click;
            Controls.Add(_cancelButton);
        }

        /// <summary>
        /// 显示进度信息
        /// </summary>
        public void SetMessage(string message)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action<string>(ShowMessage), message);
                }
                catch (InvalidOperationException)
                {
                    // The window went away between the check and the call; nothing to show.
                }
            }
            else
            {
                ShowMessage(message);
            }
        }

        /// <summary>
        /// Closes the dialog when the export is done, also if it is called before the dialog is
        /// shown.
        /// </summary>
        public void ExportFinish()
        {
            _isFinished = true;
            if (!IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new Action(Close));
                }
                catch (InvalidOperationException)
                {
                    // Already closed.
                }
            }
            else
            {
                Close();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // ExportFinish came before the dialog was on screen.
            if (_isFinished)
            {
                Close();
            }
        }

        private void ShowMessage(string message)
        {
            _messageLabel.Text = message;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // The export polls IsCancel and stops; the caller then closes the dialog.
            IsCancel = true;
            _cancelButton.Enabled = false;
            _messageLabel.Text = "正在取消...";
        }
    }
}
