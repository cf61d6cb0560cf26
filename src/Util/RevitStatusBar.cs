using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Revit2019.Util
{
    /// <summary>
    /// Looks up the status bar once, at construction. If none is found, Set does nothing.
    /// </summary>
    public class RevitStatusBar
    {
        #region Private Members

        IntPtr _StatusBarHwnd = IntPtr.Zero;
        #endregion

        #region Win32 API Members

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int SetWindowText(IntPtr hWnd, string text);
        #endregion

        #region Constructor
        /// <summary>
        /// Protected constructor, use the Create method to create a new istance 
        /// of the RevitStatusBar class.
        /// </summary>
        protected RevitStatusBar()
        {
            // MainWindowHandle is zero when the process has no visible main window, which leaves
            // the status bar handle zero.
            IntPtr mainControl = Process.GetCurrentProcess().MainWindowHandle;

            if (mainControl != IntPtr.Zero)
            {
                // Takes the first direct child of the standard status bar class that has an empty
                // title.
                _StatusBarHwnd = FindWindowEx(mainControl, IntPtr.Zero, "msctls_statusbar32", "");
            }
        }

        #endregion

        /// <summary>
        /// Set a new text to the Revit Status bar
        /// </summary>
        /// <param name="msg"></param>
        public void Set(string msg)
        {
            if (_StatusBarHwnd != IntPtr.Zero)
            {
                // The flags are NOSIZE, NOZORDER, NOACTIVATE, FRAMECHANGED and NOMOVE. Nothing
                // moves or resizes; the window only gets a frame-changed notice before the text is
                // set.
                SetWindowPos(_StatusBarHwnd, 0, 0, 0, 0, 0, (uint)0x0001 | 0x0004 | 0x0010 | 0x0020 | 0x0002);
                SetWindowText(_StatusBarHwnd, msg);
            }
        }

        /// <summary>
        /// Static method to create a new instance of the status bar
        /// </summary>
        /// <returns></returns>
        public static RevitStatusBar Create()
        {
            return new RevitStatusBar();
        }
    }
}
