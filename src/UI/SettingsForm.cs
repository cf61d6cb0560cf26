/*
 * Collects export options in a fixed-size modal dialog: an output folder and file name, a level of
 * detail from 0 to 15 that starts at 8, and four check boxes. No value is stored apart from the
 * controls, so a caller can prefill the dialog by setting the properties before showing it. The
 * "..." button opens a folder browser that starts from the current path text and writes the chosen
 * folder back into that box. OK and Cancel end the dialog with the matching DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Revit2019.UI
{
    /// <summary>
    /// Export settings dialog. The properties read and write the controls, so the caller reads
    /// them after ShowDialog returns OK.
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// Whatever is typed here or set through FilePath is returned as is. The box is not checked
        /// against the file system.
        /// </summary>
        private readonly TextBox _filePathTextBox;
        private readonly Button _filePathButton;
        private readonly TextBox _fileNameTextBox;
        private readonly NumericUpDown _levelOfDetailUpDown;
        private readonly CheckBox _exportTypePropertyCheckBox;
        private readonly CheckBox _sharedCoordinateCheckBox;
        private readonly CheckBox _exportSpaceCheckBox;
        private readonly CheckBox _shareFamilyInstanceCheckBox;

        /// <summary>
        /// 导出路径
        /// </summary>
        public string FilePath
        {
            set { _filePathTextBox.Text = value; }
            get { return _filePathTextBox.Text; }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            set { _fileNameTextBox.Text = value; }
            get { return _fileNameTextBox.Text; }
        }

        /// <summary>
        /// 是否显示选择路径按钮. Control.Visible is false while the form itself is hidden, so
        /// before ShowDialog this reads false whatever was set.
        /// </summary>
        public bool IsShowFilePathBtn
        {
            set { _filePathButton.Visible = value; }
            get { return _filePathButton.Visible; }
        }

        /// <summary>
        /// 模型精度, 0 to 15
        /// </summary>
        public int LevelOfDetail
        {
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside
            // Minimum..Maximum, so a caller passes 0 to 15. For example, 15 is kept but 16 throws.
            set { _levelOfDetailUpDown.Value = value; }
            // Value is a decimal, and the cast to int drops any fraction toward zero; for example,
            // 7.9 gives 7.
            get { return (int)_levelOfDetailUpDown.Value; }
        }

        /// <summary>
        /// 是否导出类型属性
        /// </summary>
        public bool IsExportTypeProperty
        {
            set { _exportTypePropertyCheckBox.Checked = value; }
            get { return _exportTypePropertyCheckBox.Checked; }
        }

        /// <summary>
        /// 是否使用共享坐标
        /// </summary>
        public bool IsSharedCoordinate
        {
            set { _sharedCoordinateCheckBox.Checked = value; }
            get { return _sharedCoordinateCheckBox.Checked; }
        }

        /// <summary>
        /// 是否导出空间和面积
        /// </summary>
        public bool IsExportSpace
        {
            set { _exportSpaceCheckBox.Checked = value; }
            get { return _exportSpaceCheckBox.Checked; }
        }

        /// <summary>
        /// 是否共享族实例
        /// </summary>
        public bool IsShareFamilyInstance
        {
            set { _shareFamilyInstanceCheckBox.Checked = value; }
            get { return _shareFamilyInstanceCheckBox.Checked; }
        }

        /// <summary>
        /// Every control is created here, before any property can be used, so setting FilePath or
        /// LevelOfDetail right after construction works even though the form has no window yet.
        /// </summary>
        public SettingsForm()
        {
            Text = "导出设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // Positions and sizes are absolute pixels in this client area. The FixedDialog border
            // stops the user from resizing, so nothing needs anchoring.
            ClientSize = new Size(420, 215);

            Controls.Add(new Label { Text = "导出路径", Location = new Point(12, 15), AutoSize = true });
            // The box spans x 80 to 360, which leaves room for the "..." button at 366 to 408.
            // That right edge lines up with the file name box below, which spans 80 to 408.
            _filePathTextBox = new TextBox { Location = new Point(80, 12), Width = 280 };
            Controls.Add(_filePathTextBox);
            _filePathButton = new Button { Text = "...", Location = new Point(366, 11), Size = new Size(42, 23) };
            _filePathButton.Click += FilePathButton_Click;
            Controls.Add(_filePathButton);

            Controls.Add(new Label { Text = "文件名", Location = new Point(12, 48), AutoSize = true });
            _fileNameTextBox = new TextBox { Location = new Point(80, 45), Width = 328 };
            Controls.Add(_fileNameTextBox);

            Controls.Add(new Label { Text = "模型精度", Location = new Point(12, 81), AutoSize = true });
            // The value 8 is what LevelOfDetail returns if the caller never sets it.
            _levelOfDetailUpDown = new NumericUpDown { Location = new Point(80, 78), Width = 60, Minimum = 0, Maximum = 15, Value = 8 };
            Controls.Add(_levelOfDetailUpDown);

            _exportTypePropertyCheckBox = new CheckBox { Text = "导出类型属性", Location = new Point(15, 112), AutoSize = true };
            Controls.Add(_exportTypePropertyCheckBox);
            _sharedCoordinateCheckBox = new CheckBox { Text = "使用共享坐标", Location = new Point(215, 112), AutoSize = true };
            Controls.Add(_sharedCoordinateCheckBox);
            _exportSpaceCheckBox = new CheckBox { Text = "导出空间和面积", Location = new Point(15, 142), AutoSize = true };
            Controls.Add(_exportSpaceCheckBox);
            // Sharing family instances is the only option ticked by default.
            _shareFamilyInstanceCheckBox = new CheckBox { Text = "共享族实例", Location = new Point(215, 142), AutoSize = true, Checked = true };
            Controls.Add(_shareFamilyInstanceCheckBox);

            var okButton = new Button { Text = "确定", Location = new Point(252, 180), Size = new Size(75, 25), DialogResult = DialogResult.OK };
            Controls.Add(okButton);
            var cancelButton = new Button { Text = "取消", Location = new Point(333, 180), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            Controls.Add(cancelButton);
            // The buttons' DialogResult closes the dialog; Enter and Esc press them.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void FilePathButton_Click(object sender, EventArgs e)
        {
            // The using block disposes the browser after each click, so each press opens a fresh
            // browser.
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                // Seeding the browser from the box lets it open at the folder already typed or set
                // through FilePath. An empty box leaves the browser at its default start.
                folderBrowserDialog.SelectedPath = _filePathTextBox.Text;
                // Passing this makes the settings form the owner, which keeps the browser modal
                // over it. On Cancel, the path box keeps its old text.
                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    _filePathTextBox.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }
    }
}
