/*
 * Draws label text wrapped into rows with extra spacing, measuring prefixes against the control
 * width instead of using the base label's layout. OnPaint sizes the label from the measured text,
 * then repeatedly draws the longest prefix that fits a row, and draws the remainder on the last
 * row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Revit2019.UI
{
    /// <summary>
    /// 标签多行
    /// </summary>
    public class LabelText : Label
    {
        /// <summary>
        /// Extra pixels added below each row; both the height estimate and each row's vertical
        /// offset use it.
        /// </summary>
        private int _lineDistance = 5;
        /// <summary>
        /// 行间距
        /// </summary>
        public int LineDistance
        {
            get { return _lineDistance; }
            set { _lineDistance = value; }
        }
        public LabelText()
        {
        }

        public LabelText(System.ComponentModel.IContainer container)
        {
            container.Add(this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            string strToPrint = this.Text;
            System.Drawing.Font whatFont = this.Font;
            using SolidBrush whatColor = new SolidBrush(this.ForeColor);
            SizeF stringSize = g.MeasureString(this.Text, this.Font);
            int printHeight;
            // Estimated row count: text 250 pixels wide in a 100-pixel label gives Ceiling(2.5) =
            // 3 rows, so Height becomes 3 × (text height + spacing).
            int Lines = Convert.ToInt16(Math.Ceiling(stringSize.Width / this.Width));
            this.Height = (int)Convert.ToInt16((stringSize.Height + _lineDistance) * Lines);
            this.AutoSize = false;
            float x = 0.0F;
            using System.Drawing.StringFormat drawFormat = new System.Drawing.StringFormat();
            int L = 1;
            int Index = strToPrint.Length;
            int j;
            for (j = 0; j < Index; j++)
            {
                int i;
                for (i = 0; i < strToPrint.Length; i++)
                {
                    string sub = strToPrint.Substring(0, i);
                    string sub2 = strToPrint.Substring(0, i + 1);
                    // Finds the longest prefix that fits: i characters fit and i + 1 overflow; if
                    // all remaining text fits, the loop ends with i equal to its length.
                    if (g.MeasureString(sub, this.Font).Width <= this.Width && g.MeasureString(sub2, this.Font).Width > this.Width)
                    {
                        L = i;
                        break;
                    }
                }
                if (i != strToPrint.Length)
                {
                    string sztext = strToPrint.Substring(0, L);
                    strToPrint = strToPrint.Substring(L);
                    // Row j is drawn at j × (text height + spacing); with height 12 and spacing 5,
                    // row 2 starts at y = 34.
                    printHeight = Convert.ToInt16(stringSize.Height * j) + j * LineDistance;
                    e.Graphics.DrawString(sztext, whatFont, whatColor, x, printHeight, drawFormat);
                }
                else
                {
                    break;
                }
            }
            if (j >= Index)
            {
                return;
            }
            string sztext1 = strToPrint;
            printHeight = Convert.ToInt16(stringSize.Height * j) + j * LineDistance;
            e.Graphics.DrawString(sztext1, whatFont, whatColor, x, printHeight, drawFormat);
        }
    }
}
