using System;
using System.Windows.Forms;

namespace Revit2019.Util
{
    /// <summary>
    ///     Creates a Win32 window handle object for the parent Revit window so that we
    ///     can parent our windows to it. This is used to keep windows on top of
    ///     Revit.
    /// </summary>
    public class JtWindowHandle : IWin32Window
    {
        private IntPtr handle;

        /// <summary>
        /// Wraps a raw handle as an IWin32Window, for example as the owner argument of
        /// Form.ShowDialog. The handle isn't checked.
        /// </summary>
        public JtWindowHandle(IntPtr h)
        {
            this.handle = h;
        }

        public IntPtr Handle => this.handle;
    }
}
